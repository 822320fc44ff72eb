/*
 * Shows the redeem options as a list of radio buttons under a title that names the gift, and moves
 * to the next step once one option is picked. OnCreateView inflates the layout. OnActivityCreated
 * then resolves the model and calls InitView, which sets the title, hooks the Continue button and
 * fills the list. NextStep reads the checked position back from the adapter, stores it in the
 * shared model and asks the hosting activity to advance.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Java.Lang;
using Android.App;

namespace RalviDor.Droid2015
{
    public class RedeemMethodFragment : BaseFragment
    {
        ListView mList;
        RedeemRewardViewModel mRedeemModel;
        /// <summary>
        /// The model is set here and not through arguments; a fragment rebuilt by the system takes
        /// the activity's model instead.
        /// </summary>
        public static RedeemMethodFragment Instanse(RedeemRewardViewModel model)
        {
            var r = new RedeemMethodFragment();
            r.mRedeemModel = model;
            return r;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.frag_redeem_method, container, false);
        }
        
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // This must run before InitView, because both the title and the list read from the
            // model.
            if (mRedeemModel == null)
                mRedeemModel = ((RedeemRewardActivity)Activity).RedeemModel;
            InitView();
        }

        public void InitView()
        {
            FindViewById<TextView>(Resource.Id.txt_title).Text=TitleWithGiftName(mRedeemModel.RedeemName);

            FindViewById<Button>(Resource.Id.btn_Continue).Click+=NextStep;

            mList=FindViewById<ListView>(Resource.Id.list);

            FillList();
        }

         void FillList()
        {
            // Only the first option gets reformatted through the model. The others are shown
            // exactly as the resource array holds them.
            var OptionList=Resources.GetTextArrayFormatted(Resource.Array.LBL_RedeemOption_SMS);

            OptionList[0] =mRedeemModel.FormatSMSOption(Activity,OptionList[0]);
            
            var adapter = new SimpleRadioButtonAdapter();

            adapter.UpdateListItems(OptionList);
            mList.Adapter=adapter;
        }

         void NextStep(object sender, EventArgs e)
         {
             int pos=((SimpleRadioButtonAdapter)mList.Adapter).CheckedPosition;
             // A position of -1 means no row is checked. The user sees an alert and stays on this
             // step.
             if(pos==-1)
             {
                AitActivity.Alert(Resource.String.EROR_Redeem_method,TitleWithGiftName(mRedeemModel.RedeemName));
                 return;
             }
             // The model receives the list index, not the option text, so the order of the
             // resource array decides which method each index means.
             mRedeemModel.SetRedeemMethod(pos);
             ((INavigable)Activity).NextStep();
         }

         string TitleWithGiftName(string giftName)
         {
             // The gift name fills the format placeholder in the title resource string.
             return string.Format(Resources.GetString(Resource.String.LBL_Redeem_method_title),giftName);
         }
    }
}
