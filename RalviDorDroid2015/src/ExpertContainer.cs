using System;
using System.Collections.Generic;
using System.Linq;
using RalviDor.Core;
using Android.Views;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Experts and certificates, each followed by the cells that belong to it. With sections each
    /// one starts with its ExpertCell, which the adapter turns into the header title and colours.
    /// </summary>
    public class ExpertContainer : ProductInfoContainer
    {
        private readonly List<ExpertCell> mExperts = new List<ExpertCell>();

        public ExpertContainer() : base(ContainerType.Expert)
        {
        }

        public void AddExpertOrCertificate(ProductInfo info, EventHandler<ProductInfo> click)
        {
            var cell = new ExpertCell(info) { Container = Type };
            cell.Click += click;
            mExperts.Add(cell);
        }

        public override void MergeTo(List<ProductInfoCell> cells, bool useSections)
        {
            var rest = mCells.OrderBy(c => c.Priority).ToList();
            foreach (var expert in mExperts)
            {
                if (useSections)
                {
                    cells.Add(expert);
                }
                cells.Add(new ExpertRowCell(expert) { Container = Type });
                cells.AddRange(rest.Where(c => c.ExpertId != 0 && c.ExpertId == expert.ExpertId));
                rest.RemoveAll(c => c.ExpertId != 0 && c.ExpertId == expert.ExpertId);
            }
            cells.AddRange(rest);
        }

        /// <summary>
        /// Draws an expert or certificate row through its ExpertCell: the adapter keeps no
        /// ExpertCell as a row, so the row that opens the details is this one.
        /// </summary>
        private class ExpertRowCell : ProductInfoCell
        {
            private readonly ExpertCell mExpert;

            public ExpertRowCell(ExpertCell expert)
            {
                mExpert = expert;
            }

            public override CellType Type
            {
                get { return mExpert.ExpertInfo.TypeCode == ProductInfoType.Certificate ? CellType.Certificate : CellType.Expert; }
            }

            public override long ExpertId
            {
                get { return mExpert.ExpertId; }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                return mExpert.GetView(position, convertView, parent);
            }
        }
    }
}
