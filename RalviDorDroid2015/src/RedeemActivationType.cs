/*
 * Four redeem activation routes numbered 0 to 3, ending with NoMethod.
 */
namespace RalviDor.Droid2015
{
    public enum RedeemActivationType
    {
        UsingExistingPhone = 0,
        NeedPhone = 1,
        NeedEmail = 2,
        NoMethod = 3
    }
}
