using System.Collections.Generic;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The product details part: with sections its cells follow a "product details" title.
    /// </summary>
    public class ProductDetailsContainer : ProductInfoContainer
    {
        public ProductDetailsContainer() : base(ContainerType.ProductDetails)
        {
        }

        public override void MergeTo(List<ProductInfoCell> cells, bool useSections)
        {
            if (useSections && !Empty)
            {
                cells.Add(new ProductDetailsCell() { Container = Type });
            }
            base.MergeTo(cells, useSections);
        }
    }
}
