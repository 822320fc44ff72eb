namespace RalviDor.Droid2015
{
    /// <summary>
    /// Product info header type.
    /// </summary>
    public enum ProductInfoHeaderType
    {
        /// <summary>
        /// Implicit values in declaration order, with None first as the default.
        /// </summary>
        None,
        ProductInsight,
        Expert,
        Raw
    }
}
