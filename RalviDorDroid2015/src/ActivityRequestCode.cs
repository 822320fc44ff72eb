namespace RalviDor.Droid2015
{
	/// <summary>
	/// Request codes of activities started for a result; MainActivity checks RedeemRewards as 9.
	/// </summary>
	public enum ActivityRequestCode
	{
		AuthenticationLocation = 7,
		SerialNumber = 8,
		RedeemRewards = 9
	}
}
