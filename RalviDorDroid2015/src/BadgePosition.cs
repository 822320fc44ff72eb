/*
 * Three badge placements, Top, Bottom and Center, numbered from 1.
 */
namespace RalviDor.Droid2015
{
    public enum BadgePosition
    {
        Top = 1,
        Bottom = 2,
        Center = 3
    }
}
