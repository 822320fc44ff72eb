/*
 * Adapter that shows ProductInfoCell objects in the sticky-header list, handing each row's view to
 * the cell and deriving section headers from the cell's container. The activity sets
 * CellTypeCount, HeaderVisibile, HeaderColor and IsOnlyModulesCells, then calls UpdateListItems on
 * the UI thread. GetHeaderId stores the title of the section it returns in mHeaderTitle, and
 * GetHeaderView calls it first so the title it writes matches that header. Expert header colours
 * and title come from the last ExpertCell that GetView handled.
 */
using System;
using System.Collections.Generic;
using Stickylistheaders.Interfaces;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Opengl;
using RalviDor.Core;
using Java.Lang;

namespace RalviDor.Droid2015
{
    public class ProductInfoAdapter : BaseAdapter, IStickyListHeadersAdapter
    {
        private View mHeaderView;
        /// <summary>
        /// Set as a side effect of GetHeaderId and read by GetHeaderView.
        /// </summary>
        private string mHeaderTitle;
        /// <summary>
        /// Colours and title taken from an ExpertCell in GetView for the Expert header.
        /// </summary>
        private string                              expBgColor;
        private string                              expFtColor;
        private string                              expTitle;
        private string                              rawBgColor;
        private string                              rawFtColor;
        /// <summary>
        /// Returned by ViewTypeCount; the activity sets it to the number of CellType names.
        /// </summary>
        public int CellTypeCount
        {
            get;
            set;
        }
        public ColorSettings HeaderColor
        {
            get;
            set;
        }
        public bool HeaderVisibile
        {
            get;
            set;
        }
        
        private List<ProductInfoCell> mCells = new List<ProductInfoCell> ();
        private Context context;

        public ProductInfoAdapter (Context inContext)
        {
            context = inContext;
        }

        /// <summary>
        /// Returns no item; callers use Get for the cell at a position.
        /// </summary>
        public override Java.Lang.Object GetItem (int position)
        {
            return null;
        }

        public override long GetItemId (int position)
        {
            // The cell's hash code serves as the row id.
            return mCells [position].GetHashCode();
        }

        /// <summary>
        /// When set, no cell gets the ProductInsight header; the activity sets it when no
        /// product-insight items came from the data.
        /// </summary>
        public bool IsOnlyModulesCells {
            get; set;
        }

        /// <summary>
        /// Returns the cell's own view. An ExpertCell first hands its background colour, font
        /// colour and content to the Expert header fields.
        /// </summary>
        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            if (mCells [position] is ExpertCell)
            {
                ExpertCell expertCell = (mCells [position] as ExpertCell);
                expBgColor                  = expertCell.ExpertInfo.BgColor;
                expFtColor                  = expertCell.ExpertInfo.FontColor;
                expTitle               = expertCell.ExpertInfo.Content;

                mCells.RemoveAt (position);
                NotifyDataSetChanged ();
            }
            else if (mCells [position].Container == ContainerType.RawMaterials)
            {
                rawBgColor = null;
                rawFtColor = null;
            }

            return mCells [position].GetView (position, convertView, parent);
        }

        public override int Count {
            get {
                return mCells.Count;
            }
        }

        public override int GetItemViewType (int position)
        {
            return (int)(Get (position).Type);
        }

        public override int ViewTypeCount {
            get {
                return CellTypeCount;
            }
        }

        /// <summary>
        /// Copies the cells into a new list, so later changes to the caller's list do not reach the
        /// adapter, then refreshes the view.
        /// </summary>
        public void UpdateListItems(IEnumerable<ProductInfoCell> cells) {
            mCells = new List<ProductInfoCell>(cells);
            NotifyDataSetChanged ();
        }

        public ProductInfoCell Get(int position){
            return mCells [position];
        }

        /// <summary>
        /// A new header view is inflated on every call and convertView is ignored. Headers of
        /// None type are drawn as an empty view.
        /// </summary>
        public View GetHeaderView(int position, View convertView, ViewGroup parent) {
            
            ProductInfoHeaderType headerId = ((ProductInfoHeaderType)GetHeaderId(position));
            if (headerId == ProductInfoHeaderType.None) {
                return new View (parent.Context);
            }
            
            mHeaderView = LayoutInflater.From (parent.Context).Inflate (Resource.Layout.ProductInfoHeader, parent, false);

            // The ProductInsight header uses the activity's HeaderColor, passing OrangeRed and
            // White as defaults; Expert and Raw headers are recoloured only when both of their
            // colours are set, otherwise keeping the layout's colours.
            if(HeaderColor != null && headerId == ProductInfoHeaderType.ProductInsight){
                var bgColor = ColorHelper.GetColor (HeaderColor.BgColor, Color.OrangeRed);
                var ftColor = ColorHelper.GetColor (HeaderColor.FgColor, Color.White);
                mHeaderView.SetBackgroundColor (bgColor);
                ViewHolder.Get<TextView> (mHeaderView, Resource.Id.headerText).SetTextColor (ftColor);
            }else{
                string bgColor = null;
                string ftColor = null;
                if (headerId == ProductInfoHeaderType.Expert && expBgColor != null && expFtColor != null)
                {
                    bgColor                 = expBgColor;
                    ftColor                 = expFtColor;
                }
                else if (headerId == ProductInfoHeaderType.Raw && rawBgColor != null && rawFtColor != null)
                {
                    bgColor                 = rawBgColor;
                    ftColor                 = rawFtColor;
                }

                if (bgColor != null && ftColor != null) {
                    var bgColorResult = ColorHelper.GetColor (bgColor, Color.OrangeRed);
                    var ftColorResult = ColorHelper.GetColor (ftColor, Color.White);
                    mHeaderView.SetBackgroundColor (bgColorResult);
                    ViewHolder.Get<TextView> (mHeaderView, Resource.Id.headerText).SetTextColor (ftColorResult);
                }
            }
            
            ViewHolder.Get<TextView> (mHeaderView, Resource.Id.headerText).Text = mHeaderTitle;
            return mHeaderView;
        }

        /// <summary>
        /// Every cell maps to None while headers are hidden, which collapses the list into one
        /// headerless section.
        /// </summary>
        public long GetHeaderId(int position){
            if (!HeaderVisibile) {
                return (long)(ProductInfoHeaderType.None);
            }

            ProductInfoCell cell = Get (position);
            // Order of checks: product-info cells get the ProductInsight header unless the list
            // holds only module cells, then expert container cells, then raw materials; anything
            // else falls under None.
            if (cell.IsProductInfo && !IsOnlyModulesCells) {
                mHeaderTitle = context.GetString (Resource.String.ProductInfo);
                return (long)ProductInfoHeaderType.ProductInsight;
            }

            if (cell.Container == ContainerType.Expert) {
                mHeaderTitle = expTitle;
                return (long)ProductInfoHeaderType.Expert;
            }

            if(cell.Container == ContainerType.RawMaterials){
                mHeaderTitle = context.GetString (Resource.String.RawMaterials);
                return (long)ProductInfoHeaderType.Raw;
            }

            return (long)ProductInfoHeaderType.None;
        }

        /// <summary>
        /// Returns 0 when no cell has the type, the same value as the first row's position.
        /// </summary>
        public int FirstPositionOf(CellType cellType) {
            var cell = mCells.Find (c => c.Type == cellType);
            return cell != null ? mCells.IndexOf (cell) : 0;
        }
    }
}
