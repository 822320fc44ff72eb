/*
 * Tracks the reward events still open on a product page and mirrors their summed points in a badge
 * view. Badges are looked up and refreshed on the main looper. LogAction reports a user action on
 * a pool thread along with the matching reward event, then removes every event of that action
 * type. The badge is refreshed two seconds later and hidden with animation once no events remain.
 * RewardEvents may be null, and HasRewardEvents guards each reader against that.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using RalviDor.Core;
using Java.Lang;

namespace RalviDor.Droid2015
{
    public class ProductInfoReward
    {
        public ProductInfoReward()
        {

        }

        public ProductInfoReward(RewardEventModel rewardEvent) : this()
        {
            // A null event leaves RewardEvents null rather than an empty list.
            if (rewardEvent != null)
            {
                RewardEvents = new List<RewardEventModel>() { rewardEvent };
            }
        }

        public ProductInfoReward(List<RewardEventModel> rewardEvents) : this()
        {
            RewardEvents = rewardEvents;
        }

        public BadgeContainer PointsBadge { get; set; }
        public virtual List<RewardEventModel> RewardEvents { get; set; }
        public virtual bool HasRewardEvents
        {
            get
            {
                return RewardEvents != null && RewardEvents.Any();
            }
        }

        public virtual void UpdateBadge(bool animated)
        {
            if (PointsBadge != null)
            {
                if (HasRewardEvents)
                {
                    // Null points count as 0: events worth 10, null and 5 show 15.
                    var points = RewardEvents.Sum(e => e.Points ?? 0);
                    PointsBadge.ShowBadge(points);
                }
                else
                {
                    PointsBadge.HideBadge(animated);
                }
            }
        }

        public virtual void AssignBadge(View rootView, int badgeId)
        {
            PointsBadge = ViewHolder.Get<BadgeContainer>(rootView, badgeId);
        }

        public virtual void AssignAndUpdateBadge(View rootView)
        {
            // With no id given, the badge is the view with id mainLayout.
            AssignAndUpdateBadge(rootView, Resource.Id.mainLayout);
        }

        public virtual void AssignAndUpdateBadge(View rootView, int badgeId)
        {
            // The badge lookup and update are posted to the UI thread, which alone may touch views.
            new Handler(Looper.MainLooper).Post(() =>
            {
                AssignBadge(rootView, badgeId);
                UpdateBadge(false);
            });
        }

        public void LogAction(Context context, UserActionType actionType, ProductInfo productInfo, int videoPercent)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Without product info, only the action type and the first remaining event are
                // logged. With it, the event matching the action type is sent together with the
                // label details.
                if (productInfo != null)
                {
                    UserAction action = new UserAction();

                    action.ActionType = actionType;
                    if (productInfo != null)
                    {
                        action.LabelName = productInfo.Name;
                        action.LabelId = productInfo.LabelId;
                        action.ParticipantId = productInfo.ParticipantId;
                        action.Barcode = RalvidorFragment.mScannedCode;
                        // Only the three video action types carry the product content as Url.
                        if (actionType == UserActionType.VideoClick || actionType == UserActionType.ViewVideo ||
                                actionType == UserActionType.VideoComplete)
                        {
                            action.Url = productInfo.Content;
                        }
                    }
                    // A percent of 0 or less leaves VideoPercent unset.
                    if (videoPercent > 0)
                    {
                        action.VideoPercent = videoPercent;
                    }

                    ActionHelper.LogWithRewardEvent(
                        context,
                        action,
                        EventForAction(actionType)
                    );

                }
                else
                {
                    ActionHelper.LogWithRewardEvent(context, actionType, HasRewardEvents ? RewardEvents[0] : null, true);
                }

                // Events for this action type are removed once the log call returns, so a second
                // LogAction of the same type finds no matching event.
                this.RemoveRewardEvent(actionType);
            });
        }

        public void RemoveRewardEvent(UserActionType actionType)
        {
            if (HasRewardEvents)
            {
                // Removes every event with this action type, not just the first.
                RewardEvents.RemoveAll(e => e.ActionType == actionType);
            }

            //Updating badge with a little delay after response
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                UpdateBadge(true);
            }, 2000);
        }

        public bool HasEventWithAction(UserActionType actionType)
        {
            return HasRewardEvents && RewardEvents.Any(e => e.ActionType == actionType);
        }

        public RewardEventModel EventForAction(UserActionType actionType)
        {
            if (!HasRewardEvents)
                return null;

            // Null entries are skipped, and the first match wins when several events share an
            // action type.
            return RewardEvents.FirstOrDefault(e => e != null && e.ActionType == actionType);
        }
    }
}
