/*
 * Authentication outcomes with explicit codes 10 to 16; Ok is 10, None 11.
 */
namespace RalviDor.Droid2015
{
    public enum AuthenticationResult
    {
        Ok = 10,
        None = 11,
        AuthenticationFailed = 12,
        UnknownAuthenticity = 13,
        UnknownGDTI = 14,
        UnknownBapUser = 15,
        BapActivationFailed = 16
    }
}
