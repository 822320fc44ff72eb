// Stands in for the StickyListHeaders list view (Stickylistheaders, Stickylistheaders.Interfaces, StickyList.Headers):
// a list whose rows are built through the adapter, with a header row above each row that starts a new header id.
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Stickylistheaders.Interfaces;

namespace Stickylistheaders.Interfaces
{
    public interface IStickyListHeadersAdapter : IListAdapter
    {
        View GetHeaderView(int position, View convertView, ViewGroup parent);
        long GetHeaderId(int position);
    }

    public interface IOnHeaderListClickListener : IJavaObject
    {
        void OnHeaderClick(StickyListHeadersListView listView, View header, int itemPosition, long headerId, bool currentlySticky);
    }
}

namespace Stickylistheaders
{
    public class StickyListHeadersListView : ListView
    {
        public StickyListHeadersListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IOnHeaderListClickListener OnHeaderListClickListener { get; set; }
        public new IStickyListHeadersAdapter Adapter { get { return mAdapter as IStickyListHeadersAdapter; } set { SetAdapterInternal(value); } }

        /// <summary>Row i is wrapped with its header (header above the row) where the header id changes; a header tap reaches the listener.</summary>
        internal override void Rebuild()
        {
            base.Rebuild();
            var adapter = Adapter;
            if (adapter == null) return;
            var rows = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            long? previous = null;
            for (int i = 0; i < rows.Count; i++)
            {
                long id = adapter.GetHeaderId(i);
                if (id == previous) { AddView(rows[i]); continue; }
                previous = id;
                int position = i;
                var header = adapter.GetHeaderView(i, null, this);
                header.Click += (s, e) => OnHeaderListClickListener?.OnHeaderClick(this, (View)s, position, id, false);
                var wrapper = new LinearLayout(Context);
                wrapper.AddView(header);
                wrapper.AddView(rows[i]);
                AddView(wrapper);
            }
        }
    }
}

namespace StickyList.Headers
{
    /// <summary>The namespace the app imports; none of its types is called.</summary>
    static class Namespace { }
}
