/*
 * Sends the reward broadcasts that RewardsBroadcastReceiver decodes, using its action and extra
 * constants so both sides agree; each call is a plain, unordered SendBroadcast.
 */
using Android.Content;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// Broadcasts reward points: points just earned, or the user's new totals.
	/// </summary>
	public static class RewardsBroadcastSender
	{
		public static void PointsAdded(Context context, int points)
		{
			context.SendBroadcast(new Intent(RewardsBroadcastReceiver.ActionPointsAdded).PutExtra(RewardsBroadcastReceiver.ExtraNewPoints, points));
		}

		public static void PointsChanged(Context context, int acceptedPoints, int pendingPoints)
		{
			context.SendBroadcast(new Intent(RewardsBroadcastReceiver.ActionPointsChanged)
				.PutExtra(RewardsBroadcastReceiver.ExtraAcceptedPoints, acceptedPoints)
				.PutExtra(RewardsBroadcastReceiver.ExtraPendingPoints, pendingPoints));
		}
	}
}
