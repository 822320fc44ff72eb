/*
 * Distinguishes a receipt photo (0) from a product photo (1).
 */
namespace RalviDor.Droid2015
{
    public enum PurchasePhotoType
    {
        Receipt,
        Product
    }
}
