using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// The strip of page tabs, added in PageType order. Linked to the main pager a tap selects the
	/// page; elsewhere it opens the main screen on that page.
	/// </summary>
	public class TabBar : LinearLayout
	{
		static readonly int[] TabIds = { Resource.Id.tab_purchases, Resource.Id.tab_live_chat, Resource.Id.tab_ralvidor, Resource.Id.tab_rewards, Resource.Id.tab_settings };

		ViewPager mViewPager;

		public TabBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// The second id is the tab's title when it names a string; the product screen, whose bar
		/// selects no tab, passes its tabs' lit icons there.
		/// </summary>
		public void AddTab(PageType page, int iconId, int titleOrLitIconId)
		{
			Add(new TextView(Context), page, iconId, titleOrLitIconId);
		}

		public RewardsTab AddTab(PageType page, int iconId, int titleOrLitIconId, int points)
		{
			var tab = Add(new RewardsTab(Context), page, iconId, titleOrLitIconId);
			tab.SetPoints(points);
			return tab;
		}

		T Add<T>(T tab, PageType page, int iconId, int titleOrLitIconId) where T : TextView
		{
			if (Resources.GetResourceTypeName(titleOrLitIconId) == "string")
			{
				tab.SetText(titleOrLitIconId);
			}
			tab.Id = TabIds[(int)page];
			tab.Gravity = GravityFlags.Center;
			tab.SetCompoundDrawablesWithIntrinsicBounds(0, iconId, 0, 0);
			tab.Click += (sender, e) => OpenPage(page);
			AddView(tab, new LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1));
			return tab;
		}

		public void LinkToViewPager(ViewPager viewPager)
		{
			mViewPager = viewPager;
			mViewPager.PageSelected += (sender, e) => SelectTab(e.Position);
			SelectTab(mViewPager.CurrentItem);
		}

		void OpenPage(PageType page)
		{
			if (mViewPager != null)
			{
				mViewPager.CurrentItem = (int)page;
				return;
			}
			Context.StartActivity(new Intent(Context, typeof(MainActivity))
				.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop)
				.PutExtra(MainActivity.OpenCertainScreen, (int)page));
		}

		void SelectTab(int position)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				GetChildAt(i).Selected = i == position;
			}
		}
	}

	/// <summary>
	/// The rewards tab, showing the user's points after its title.
	/// </summary>
	public class RewardsTab : TextView
	{
		readonly Handler mHandler = new Handler(Looper.MainLooper);
		string mTitle;

		public RewardsTab(Context context) : base(context)
		{
		}

		/// <summary>
		/// May be called from any thread; the text changes on the UI thread.
		/// </summary>
		public void SetPoints(int points)
		{
			mTitle = mTitle ?? Text;
			StopAllUpdates();
			mHandler.Post(() => Text = string.IsNullOrEmpty(mTitle) ? points.ToString() : mTitle + " " + points);
		}

		public void StopAllUpdates()
		{
			mHandler.RemoveCallbacksAndMessages(null);
		}
	}
}
