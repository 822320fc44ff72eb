/*
 * Rows live in a private list that subclasses read by position; GetItem always returns null and
 * each row's id is its position, so callers use Get instead.
 */
using System.Collections.Generic;
using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The app's list adapter over items of T: UpdateListItems replaces them, rows are reached
    /// through Get.
    /// </summary>
    public abstract class AitAdapter<T> : BaseAdapter
    {
        protected List<T> mItems = new List<T>();

        public override int Count
        {
            get { return mItems.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public T Get(int position)
        {
            return mItems[position];
        }

        public IEnumerable<T> GetAll()
        {
            return mItems;
        }

        public void UpdateListItems(IEnumerable<T> items)
        {
            // The items are copied into a new list, so later changes to the caller's collection
            // show only after the next update.
            mItems = new List<T>(items);
            NotifyDataSetChanged();
        }
    }
}
