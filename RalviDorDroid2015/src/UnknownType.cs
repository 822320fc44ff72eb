/*
 * Marks what is unknown: a place or store (0), or a barcode (1).
 */
namespace RalviDor.Droid2015
{
    public enum UnknownType
    {
        PlaceOrStore = 0,
        Barcode = 1
    }
}
