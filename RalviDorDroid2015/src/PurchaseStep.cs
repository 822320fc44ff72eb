/*
 * Four purchase steps, CommonInfo through Summary, numbered 0 to 3.
 */
namespace RalviDor.Droid2015
{
    public enum PurchaseStep
    {
        CommonInfo,
        ReceiptPhoto,
        ProductPhoto,
        Summary
    }
}
