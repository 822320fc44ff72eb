namespace RalviDor.Droid2015
{
    public partial class RMTCellView : RMTCellViewBase
    {
    }
}
