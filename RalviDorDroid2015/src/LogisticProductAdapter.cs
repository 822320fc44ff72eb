/*
 * Feeds a list of product view models into an Android list, drawing each row by product kind, with
 * an edit mode in which rows can be deleted and the whole set rolled back. The list given to
 * UpdateListItems is kept by reference, so deletes and restores change that same list.
 * ChangeEditMode drives the snapshot: entering edit mode copies the list, restoring puts the copy
 * back, and leaving discards it. Each change notifies both CollectionChanged subscribers and the
 * list view.
 */
using System.Collections.Generic;
using RalviDor.Core;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Threading;
using Android.OS;

namespace RalviDor.Droid2015
{
    public class LogisticProductAdapter : BaseAdapter
    {
        private Boolean mEditMode;
        private List<AssignProductViewModel> mItems;
        private List<AssignProductViewModel> mOriginItems;
        /// <summary>
        /// Raised with null event args on every NotifyDataSetChanged, before the base adapter tells
        /// the list to redraw.
        /// </summary>
        public EventHandler CollectionChanged;

        public override void NotifyDataSetChanged()
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, null);
            }
            base.NotifyDataSetChanged();
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {   
            // The id is the view model's hash code, so it follows that object's GetHashCode rather
            // than its position.
            return mItems[position].GetHashCode();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Get(position);
			if (convertView == null)
			{
				var inflater = LayoutInflater.From(parent.Context);
				convertView = inflater.Inflate(Resource.Layout.list_item_picker, parent, false);
			}
			var tvName = ViewHolder.Get<TextView>(convertView, Resource.Id.tv_product_name);
            var tvBarcode = ViewHolder.Get<TextView>(convertView, Resource.Id.tv_barcode);
            var ivDelete = ViewHolder.Get<ImageView>(convertView, Resource.Id.iv_delete);
            var tvQuantity = ViewHolder.Get<TextView>(convertView, Resource.Id.tv_quantity);

            // Databar items with children show their GTIN and child count; without children they
            // show the trimmed displayed barcode and no count. Any other item type is labelled as
            // a multipack, e.g. the multipack text followed by "#7" for id 7.
            if (item.ProductInfo != null)
            {
                if (item.ProductInfo.ItemType == LogisticItemType.Databar)
                {
                    tvName.Text = item.ProductInfo.ProductName;
                    tvBarcode.Text = item.HasChildren ? item.ProductInfo.Gtin : item.DisplayedBarcode.Trim();
                    if (item.HasChildren)
                    {
                        tvQuantity.Text = item.ChildrenCount.ToString();
                        tvQuantity.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        tvQuantity.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    tvName.Text = parent.Context.Resources.GetString(Resource.String.multipackPlainText) + " " + string.Format("#{0}", item.ProductInfo.MultipackId);
                    tvBarcode.Text = item.DisplayedBarcode;
                    tvQuantity.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                tvName.Text = item.DisplayedName;
                tvBarcode.Text = item.DisplayedBarcode;
                tvQuantity.Text = item.ChildrenCount.ToString();
                // Without product info, the child count is shown only for node items.
                if (!item.Node)
                {
                    tvQuantity.Visibility = ViewStates.Gone;
                }
                else
                {
                    tvQuantity.Visibility = ViewStates.Visible;
                }
            }

			ivDelete.Visibility = mEditMode ? ViewStates.Visible : ViewStates.Gone;
			// The tag is rewritten on every bind so a recycled row's icon deletes the row it now
			// shows; removing before adding keeps a single handler per view.
			ivDelete.Tag = position;
			if (mEditMode)
			{
				ivDelete.Click -= OnDeleteClick;
				ivDelete.Click += OnDeleteClick;
			}

            return convertView;
        }

        public override int Count
        {
            get 
            { 
                // Zero until UpdateListItems supplies a list.
                if (mItems == null)
                {
                    return 0;
                }
                return mItems.Count;
            }
        }

        public void UpdateListItems(List<AssignProductViewModel> newItems)
        {
            mItems = newItems;
            NotifyDataSetChanged();
        }

        public AssignProductViewModel Get(int position)
        {
            return mItems[position];
        }

        public List<AssignProductViewModel> GetAll()
        {
            return mItems;
        }

        public void SaveOriginItems()
        {
	        // The snapshot is taken on the UI thread, ahead of any edit made right away.
	        new Handler(Looper.MainLooper).Post(() => 
	        {
	            // A shallow copy: the list is new but its view models are shared with mItems.
	            mOriginItems = new List<AssignProductViewModel>(mItems);
            });
        }

        public void RestoreOriginItems()
        {
            if (mOriginItems != null)
            {
                // Restored in place, so anyone holding the list from GetAll or UpdateListItems
                // sees the rollback.
                mItems.Clear();
                mItems.AddRange(mOriginItems);
                NotifyDataSetChanged();
            }
        }

        public void DeleteItem(int position)
        {
            mItems.RemoveAt(position);
            NotifyDataSetChanged();
        }

        public void ChangeEditMode(Boolean edit, Boolean restoreOrigins)
        {
            mEditMode = edit;
            // Restoring runs before the new snapshot is taken, so entering edit mode with restore
            // set snapshots the restored list.
            if (restoreOrigins)
            { 
                RestoreOriginItems();
            }
            else
            {
                NotifyDataSetChanged();
            }
            if (edit)
            {
                SaveOriginItems();
            }
            else
            {
                // Leaving edit mode, with or without restore, drops the snapshot, so
                // RestoreOriginItems does nothing until edit mode is entered again.
                if (mOriginItems != null)
                {
                    mOriginItems.Clear();
                }
                mOriginItems = null;
            }
        }

		public void OnDeleteClick(object sender, EventArgs e)
		{
		    var position = (int) ((ImageView) sender).Tag;
			DeleteItem(position);
		}

        public Int32 TotalCount
        {
            get
            {
                // Delegates to the view model's static count over the current list.
                return AssignProductViewModel.TotalCount(mItems);
            }
        }
    }
}
