/*
 * Base class for the app's fragments. It marks itself Destroyed once detached, and it forwards
 * settings, toolbar, view lookup, UI-thread and activity-start calls to the hosting BaseActivity.
 */
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Content;
using System;

namespace RalviDor.Droid2015
{
	public class BaseFragment : Fragment
	{
        public bool Destroyed { get; set; }

        public override void OnDetach()
        {
            base.OnDetach();
            Destroyed = true;
        }

        /// <summary>
        /// Casts the host on every access, so the fragment must be attached to a BaseActivity.
        /// </summary>
        public BaseActivity AitActivity => (BaseActivity)Activity;
		public SettingsHelper Settings => AitActivity.Settings;
		public ActionBar Toolbar => AitActivity.SupportActionBar;

		public new View FindViewById(int id)
		{
			return View.FindViewById(id);
		}

		public new T FindViewById<T>(int id) where T : View
		{
			return View.FindViewById<T>(id);
		}

		public void RunOnUiThread(Action action)
		{
			Activity.RunOnUiThread(action);
		}

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(Activity, type));
		}
	}
}
