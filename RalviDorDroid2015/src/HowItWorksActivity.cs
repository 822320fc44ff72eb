using Android.App;
using Android.OS;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// How the app works, from the Settings tab; viewing it earns the reward its badge there shows.
	/// </summary>
	[Activity]
	public class HowItWorksActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			AboutUsActivity.ShowInfoPage(this, Resource.String.how_it_works, Resource.String.how_it_works_text, UserActionType.ViewHowTo);
		}
	}
}
