/*
 * Marks whether a record is being created (0) or edited (1).
 */
namespace RalviDor.Droid2015
{
    public enum RecordModeType
    {
        New = 0,
        Edit = 1
    }
}
