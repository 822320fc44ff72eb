using System.Collections.Generic;
using System.Linq;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Groups the cells of one part of the product screen; they are merged into the list in
    /// priority order.
    /// </summary>
    public class ProductInfoContainer
    {
        protected readonly List<ProductInfoCell> mCells = new List<ProductInfoCell>();

        public ContainerType Type { get; private set; }

        public ProductInfoContainer(ContainerType type)
        {
            Type = type;
        }

        public bool Empty
        {
            get { return !mCells.Any(); }
        }

        public void AddCell(ProductInfoCell cell)
        {
            cell.Container = Type;
            mCells.Add(cell);
        }

        /// <summary>
        /// Appends the cells, lowest priority value first; equal priorities keep their order.
        /// Sections are what a container adds around its cells.
        /// </summary>
        public virtual void MergeTo(List<ProductInfoCell> cells, bool useSections)
        {
            cells.AddRange(mCells.OrderBy(c => c.Priority));
        }
    }
}
