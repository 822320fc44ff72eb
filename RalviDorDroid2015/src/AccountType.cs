namespace RalviDor.Droid2015
{
    /// <summary>
    /// Account type.
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// Starts at 1, so the default zero matches no account type.
        /// </summary>
        Phone = 1,
        Facebook
    }
}
