using Android.Content;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	public static class ActionHelper
	{
		public static void LogWithRewardEvent(Context context, UserActionType actionType, RewardEventModel rewardEvent = null, bool animated = false)
		{
			LogWithRewardEvent(context, new UserAction { ActionType = actionType }, rewardEvent, animated);
		}

		/// <summary>
		/// Logs the action and adds its reward to the pending points. Without a reward event the
		/// stored system reward for the action is taken, looked up before the action is logged.
		/// </summary>
		public static async void LogWithRewardEvent(Context context, UserAction action, RewardEventModel rewardEvent, bool animated = false)
		{
			int points = rewardEvent != null ? rewardEvent.Points ?? 0 : (await SystemRewardEvent.GetAppropriateEventAsync(action))?.Points ?? 0;
			UserAction.Log(action);
			if (points > 0)
			{
				if (animated)
				{
					PointsAnimation.Show(context, points);
				}
				RewardsBroadcastSender.PointsAdded(context, points);
			}
		}
	}
}
