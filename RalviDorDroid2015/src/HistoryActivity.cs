/*
 * Shows the user's scan history as a list that loads more pages as the user scrolls. OnCreate
 * builds the list and asks for the first page, and the scroll listener asks for each later one.
 * Each page of ids from ScanModel.PreviousIds is checked against scans stored on the device, which
 * are shown at once. Ids not found there are fetched from the server in batches, saved and
 * appended. The ContinueWith continuation and the timer handler may run off the UI thread, so view
 * changes go through RunOnUiThread. mLoadingInProgress is set when a page is requested and cleared
 * when its batches finish or an error arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalviDor.Core;
using System.Timers;
using Android.Util;

namespace RalviDor.Droid2015
{
    [Activity]
    public class HistoryActivity : BaseActivity
    {
        private ListView mProductsList;
        private ProgressBar mProgress;
        /// <summary>
        /// Lowest scan id loaded so far; zero asks for the newest page.
        /// </summary>
        private Int64 mHeadScanId;
        private Boolean mLoadingInProgress;
        private Timer mRefreshDateTimer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_history);

            InitToolbar();
            InitLayout();
            GetLastScans();

            UserAction.Log(UserActionType.ViewHistory);
        }

        protected override void OnStop()
        {
            // Stopped here and recreated by StartTimerIfNeeded after the next page loads.
            if (mRefreshDateTimer != null)
            {
                mRefreshDateTimer.Stop();
                mRefreshDateTimer = null;
            }
            base.OnStop();
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetTitle(Resource.String.historyTitle);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        private void InitLayout()
        {
            mProgress = FindViewById<ProgressBar>(Resource.Id.progress);
            mProductsList = FindViewById<ListView>(Resource.Id.products_list);
            EndlessScrollListener scrollListener = new EndlessScrollListener();
            scrollListener.LoadNewPage += OnLoadNewPage;
            mProductsList.SetOnScrollListener(scrollListener);
            ProductAdapter adapter = new ProductAdapter();
            mProductsList.Adapter = adapter;
            // The same adapter that holds the rows also handles taps on them.
            mProductsList.OnItemClickListener = adapter;
        }

        private void OnLoadNewPage(Object sender, EndlessScrollListener.LoadNewPageEventArgs e)
        {
            // Guards against overlapping page requests while scrolling.
            if (!mLoadingInProgress)
            {
                GetLastScans();
            }
        }

        private void GetLastScans()
        {
            mLoadingInProgress = true;

            // mHeadScanId is zero on the first call and the oldest id loaded so far on later
            // calls.
            ScanModel.PreviousIds(mHeadScanId, GetLastScansSuccess, GetLastScansError);
        }

        private ProductAdapter ListAdapter
        {
            // The cast relies on InitLayout having set a ProductAdapter before any page arrives.
            get { return (ProductAdapter)mProductsList.Adapter; }
        }

        private void GetLastScansSuccess(ScanIdResponse response)
        {
            if (response.ScanIds != null && response.ScanIds.Any())
            {
                // Ids arrive newest first, so the last one becomes the new head for the next page.
                Int64 fromId = response.ScanIds[0];
                Int64 toId = response.ScanIds[response.ScanIds.Length - 1];
                // For example, ids [50, 49, 45] give fromId 50 and toId 45, so the next request
                // starts from 45.
                mHeadScanId = toId;
                // Local scans in the range are shown first; ids absent locally are fetched from
                // the server.
                UserScan.GetBetweenAsync(toId, fromId).ContinueWith(t =>
                {
                    // The lower id is passed first, so the local query covers 45 to 50 in the
                    // example above.
                    List<Int64> missingScanIds = new List<long>();
                    if (t.Result.Any())
                    {
                        AddScans(t.Result);
                        //load missing scans
                        foreach (var scanId in response.ScanIds)
                        {
                            // Each page id is searched for in the local results, and only ids with
                            // no local scan are queued.
                            if (t.Result.FirstOrDefault(s => s.ScanId == scanId) == null)
                            {
                                missingScanIds.Add(scanId);
                            }
                        }
                    }
                    else
                    {
                        // No scan in this range is stored locally, so every id on the page is
                        // fetched from the server.
                        missingScanIds.AddRange(response.ScanIds);
                    }
                    LoadMissingScans(missingScanIds);
                });
            }
            else
            {
                // An empty page leaves mLoadingInProgress true, so no further pages are requested.
                RunOnUiThread(HideProgress);
            }
        }

        private void GetLastScansError(BaseResponse response)
        {
            // Unlike an empty page, an error clears the flag, so a later scroll can try again.
            mLoadingInProgress = false;
            RunOnUiThread(HideProgress);
        }

        private void LoadMissingScans(List<Int64> missingIds)
        {
            if (missingIds.Count > 0)
            {
                // Missing ids are fetched ten at a time, recursing until the list is empty; e.g.
                // 23 ids take 10, 10, then 3.
                ScanModel.PreviousScans(missingIds.Take(10).ToArray(), response =>
                {
                    //refresh DB
                    UserScan.Add(response.Scans);
                    // Each server batch is sorted newest first, the same order as the page ids,
                    // before it is appended.
                    AddScans(response.Scans.OrderByDescending(s => s.ScanId));
                    // This caps the removal at the list size, so a final batch of 3 removes 3 and
                    // RemoveRange stays in range.
                    int removeCount = missingIds.Count >= 10 ? 10 : missingIds.Count;
                    missingIds.RemoveRange(0, removeCount);
                    LoadMissingScans(missingIds);
                }, GetLastScansError);
            }
            else
            {
                // The flag is cleared only after the last batch, so scrolling cannot start a new
                // page while ids are still being fetched.
                mLoadingInProgress = false;
                //start timer
                StartTimerIfNeeded();
            }
        }

        private void AddScans(IEnumerable<UserScan> scans)
        {
            RunOnUiThread(() =>
            {
                HideProgress();
                // Stored scans arrive as UserScan and server scans as Scan, so there is one
                // overload for each. Both hide the progress bar, since any data that arrives ends
                // the first spinner.
                ListAdapter.AddListItems(scans);
            });
        }

        private void AddScans(IEnumerable<Scan> scans)
        {
            RunOnUiThread(() =>
            {
                HideProgress();
                ListAdapter.AddListItems(scans);
            });
        }

        private void HideProgress()
        {
            mProgress.Visibility = ViewStates.Gone;            
        }

        private void StartTimerIfNeeded()
        {
            // The null check keeps a single timer running. OnStop sets it back to null so that the
            // next finished page load starts a new one.
            if (mRefreshDateTimer == null)
            {
                // Redraws the list every minute so relative dates stay current.
                mRefreshDateTimer = new Timer(60000);
                mRefreshDateTimer.Elapsed += (sender, e) =>
                    {
                        RunOnUiThread(ListAdapter.NotifyDataSetChanged);
                    };
                mRefreshDateTimer.Start();
            }
        }
    }
}
