/*
 * Tags a record as a scan, a purchase, or neither (None).
 */
namespace RalviDor.Droid2015
{
    public enum RecordType
    {
        Scan,
        Purchase,
        None
    }
}
