/*
 * Turns list scroll callbacks into LoadNewPage events. It fires once the last item comes within
 * VisibleThreshold rows of view, then waits until the item count grows before it can fire again.
 * mCurrentPage counts the pages seen through that growth, and a shrinking count resets it.
 */
using System;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class EndlessScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
    {
        public class LoadNewPageEventArgs : EventArgs
        {
            public int Page { get; set; }

            public int TotalItemCount { get; set; }
        }

        private const int VisibleThreshold = 2;
        private const int StartingPageIndex = 0;
        private int mCurrentPage = 0;
        private int mPreviousTotalItemCount = 0;
        #pragma warning disable 414
        private bool mLoading = true;
        #pragma warning restore 414

        public event EventHandler<LoadNewPageEventArgs> LoadNewPage;

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // A smaller total than before means the list was replaced, so the page count restarts.
            // An empty list also re-arms the wait for growth.
            if (totalItemCount < mPreviousTotalItemCount)
            {
                mCurrentPage = StartingPageIndex;
                mPreviousTotalItemCount = totalItemCount;
                if (totalItemCount == 0)
                {
                    mLoading = true;
                }
            }

            if (mLoading && (totalItemCount > mPreviousTotalItemCount))
            {
                mLoading = false;
                mPreviousTotalItemCount = totalItemCount;
                mCurrentPage++;
            }

            // Example: with 20 items and 8 visible, the event fires once firstVisibleItem reaches
            // 10, since 20 - 8 = 12 <= 10 + 2.
            if (!mLoading && (totalItemCount - visibleItemCount) <= (firstVisibleItem + VisibleThreshold))
            {
                if (LoadNewPage != null)
                {
                    LoadNewPage(this, new LoadNewPageEventArgs() { Page = mCurrentPage + 1, TotalItemCount = totalItemCount});
                }

                mLoading = true;
            }
        }

        public void OnScrollStateChanged(AbsListView view, ScrollState scrollState) 
        {
        }
    }
}
