using Android.App;
using Android.OS;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// About us, from the Settings tab; viewing it earns the reward its badge there shows.
	/// </summary>
	[Activity]
	public class AboutUsActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			ShowInfoPage(this, Resource.String.about_us, Resource.String.about_us_text, UserActionType.ViewAboutUs);
		}

		/// <summary>
		/// Shows a titled text page and logs its viewing.
		/// </summary>
		public static void ShowInfoPage(BaseActivity activity, int titleId, int textId, UserActionType actionType)
		{
			activity.SetContentView(Resource.Layout.info_page);
			activity.InitToolbar();
			activity.SupportActionBar.SetTitle(titleId);
			activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			activity.FindViewById<TextView>(Resource.Id.info_text).SetText(textId);
			ActionHelper.LogWithRewardEvent(activity.ApplicationContext, actionType, null, true);
		}
	}
}
