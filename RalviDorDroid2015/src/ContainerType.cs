/*
 * Five container groupings numbered 0 to 4, TopInfo through RawMaterials.
 */
namespace RalviDor.Droid2015
{
    /// <summary>
    /// Container type.
    /// </summary>
    public enum ContainerType
    {
        TopInfo = 0,
        Expert = 1,
        ProductInsight = 2,
        ProductDetails = 3,
        RawMaterials = 4
    }
}
