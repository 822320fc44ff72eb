namespace RalviDor.Droid2015
{
	/// <summary>
	/// Page type.
	/// </summary>
	public enum PageType
	{
		/// <summary>
		/// Later pages number implicitly from 0, in order.
		/// </summary>
		Purchases = 0,
		LiveChat,
		Ralvidor,
		Rewards,
		Settings
	}
}
