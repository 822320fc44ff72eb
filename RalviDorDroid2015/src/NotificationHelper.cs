namespace RalviDor.Droid2015
{
	public static class NotificationHelper
	{
		/// <summary>
		/// The live chat channel on screen, 0 for none.
		/// </summary>
		public static int mCurrentChannel;
	}
}
