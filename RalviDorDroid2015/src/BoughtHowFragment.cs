/*
 * Shows a single-choice list built from the bought_how_choices string array and reports the
 * checked row to the hosting activity. OnActivityCreated calls InitView, which titles the shared
 * bought_page layout, wires the button to NextStep and fills mList. NextStep reads the adapter
 * back from mList, so FillList must have run first. The hosting activity has to implement
 * IOnItemSelected, or the cast in NextStep throws.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class BoughtHowFragment : BaseFragment
    {
        private ListView mList;

        public static BoughtHowFragment Instance()
        {
            return new BoughtHowFragment();
        }

        #region events

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.bought_page, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            InitView();
        }

        public void InitView()
        {
            FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.bought_how_title);

            var btn = FindViewById<Button>(Resource.Id.button);
            btn.SetText(Resource.String.bought_how_next);
            btn.Click += NextStep;

            mList = FindViewById<ListView>(Resource.Id.list);

            FillList();
        }

        #endregion

        #region helper methoods
        private void FillList()
        {
            // Each string becomes a model with only Name set, so Id keeps its default value and
            // the row position is what identifies the choice.
            var list = Resources.GetStringArray(Resource.Array.bought_how_choices);

            var locations = new List<AuthenticateLocationModel>();
            foreach (var item in list)
            {
                locations.Add(new AuthenticateLocationModel() { Name = item });
            }

            var adapter = new AuthenticationLocationAdapter();
            adapter.UpdateListItems(locations);
            mList.Adapter = adapter;
        }

        #endregion

        #region event handler
        private void NextStep(object sender, EventArgs e)
        {
            // The checked position goes to the activity as is, and the second argument is always 1
            // here. BoughtWhereFragment instead passes the chosen location's Id.
            var adapter = (AuthenticationLocationAdapter)mList.Adapter;
            ((IOnItemSelected)Activity).OnItemSelected(adapter.CheckedPosition, 1);
        }
        #endregion
    }
}
