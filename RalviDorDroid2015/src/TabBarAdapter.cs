/*
 * Supplies the five pages of the tab bar, mapping each position through PageType to a fragment and
 * a title string. LiveChatChannelId and ScanId are set from outside before the chat page is built,
 * and are used once.
 */
using Java.Interop;
using RalviDor.Droid2015.Utilities;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;

namespace RalviDor.Droid2015
{
	public class TabBarAdapter : FragmentStatePagerAdapter
	{
		public TabBarAdapter (FragmentManager fragmentManager) : base (fragmentManager) 
		{
			LiveChatChannelId = 0;
		}

		public int LiveChatChannelId { get; set; }
		public long? ScanId { get; set; }

		public override int Count
		{
			get
			{
				// Fixed at 5, one per PageType case handled in GetItem and TitleForPage.
				return 5;
			}
		}

		public override Fragment GetItem (int position)
		{
			switch ((PageType)position)
			{
                case PageType.Purchases:
                    return PurchasesFragment.Instance();
				case PageType.LiveChat:
                    // Both values are used once and reset, so a later rebuild of the chat page
                    // gets channel 0 and no scan id.
                    var result = LiveChatFragment.Instance(LiveChatChannelId, ScanId);
                    LiveChatChannelId = 0;
                    ScanId = null;
					return result;
				case PageType.Ralvidor:
					return RalvidorFragment.Instance();
				case PageType.Rewards:
					return RewardsFragment.Instance();
				case PageType.Settings:
					return SettingsFragment.Instance();
			}

			// A position with no matching PageType gets no fragment.
			return null;
		}

		public static int TitleForPage(int position)
		{
			switch ((PageType)position)
			{
                case PageType.Purchases:
                    return Resource.String.purchases;
                case PageType.LiveChat:
                    return Resource.String.chat;
				case PageType.Ralvidor:
					return Resource.String.authenticate;
				case PageType.Rewards:
					return Resource.String.rewards;
				case PageType.Settings:
					return Resource.String.settings;
			}

			// Positions with no matching PageType fall back to the authenticate title.
			return Resource.String.authenticate;
		}
	}
}
