namespace RalviDor.Droid2015
{
    /// <summary>
    /// Base of RMTCellView, which adds nothing to it.
    /// </summary>
    public class RMTCellViewBase
    {
    }
}
