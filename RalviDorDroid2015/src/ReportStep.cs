/*
 * Two report steps: SelectBrand (0) and EnterLocationAndType (1).
 */
namespace RalviDor.Droid2015
{
    public enum ReportStep
    {
        SelectBrand,
        EnterLocationAndType
    }
}
