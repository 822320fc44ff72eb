/*
 * Turns the two reward broadcasts into typed C# events. OnReceive matches the intent action
 * against the same constants RewardsBroadcastSender uses, reads the extras into event args and
 * raises PointsAdded or PointsUpdated; any other action is ignored.
 */
using System;
using Android.Content;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// Receives the reward points broadcasts of RewardsBroadcastSender.
	/// </summary>
	public class RewardsBroadcastReceiver : BroadcastReceiver
	{
		public const string ActionPointsAdded = "com.ait.ralvidor.POINTS_ADDED";
		public const string ActionPointsChanged = "com.ait.ralvidor.POINTS_CHANGED";
		public const string ExtraNewPoints = "new_points";
		public const string ExtraAcceptedPoints = "accepted_points";
		/// <summary>
		/// OnReceive reads a missing extra as 0.
		/// </summary>
		public const string ExtraPendingPoints = "pending_points";

		public class NewPointsArgs : EventArgs
		{
			public int NewPoints { get; set; }
		}

		public class ChangePointsArgs : EventArgs
		{
			public int AcceptedPoints { get; set; }
			public int PendingPoints { get; set; }
		}

		public event EventHandler<NewPointsArgs> PointsAdded;
		public event EventHandler<ChangePointsArgs> PointsUpdated;

		/// <summary>
		/// A new filter each time, since callers set its priority.
		/// </summary>
		public static IntentFilter ActionFilter
		{
			// Both actions go into one filter, so a single registration receives either broadcast.
			get
			{
				var filter = new IntentFilter(ActionPointsAdded);
				filter.AddAction(ActionPointsChanged);
				return filter;
			}
		}

		public override void OnReceive(Context context, Intent intent)
		{
			if (intent.Action == ActionPointsAdded)
			{
				// With no subscriber, the broadcast is dropped without error.
				PointsAdded?.Invoke(this, new NewPointsArgs { NewPoints = intent.GetIntExtra(ExtraNewPoints, 0) });
			}
			else if (intent.Action == ActionPointsChanged)
			{
				PointsUpdated?.Invoke(this, new ChangePointsArgs
				{
					AcceptedPoints = intent.GetIntExtra(ExtraAcceptedPoints, 0),
					PendingPoints = intent.GetIntExtra(ExtraPendingPoints, 0)
				});
			}
		}
	}
}
