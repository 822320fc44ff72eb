using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// Wraps a view and shows the reward points it earns as a badge.
	/// </summary>
	public class BadgeContainer : FrameLayout
	{
		readonly TextView mBadge;

		public BadgeContainer(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			mBadge = new TextView(context) { Visibility = ViewStates.Gone };
			AddView(mBadge);
		}

		public void ShowBadge(int points)
		{
			mBadge.Text = "+" + points;
			mBadge.Visibility = ViewStates.Visible;
		}

		public void HideBadge(bool animated)
		{
			mBadge.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Shows the points the stored system rewards give for the action.
		/// </summary>
		public async void AssignPoints(UserActionType actionType)
		{
			int points = await SystemRewardEvent.PointsForEventAsync(actionType, 0, 0);
			Post(() =>
			{
				if (points > 0)
					ShowBadge(points);
				else
					HideBadge(false);
			});
		}
	}
}
