/*
 * Lists the user's purchases, newest first, and handles taps on them. Items are merged by ScanId,
 * then the list is resorted and refreshed on the main looper, so the add methods and
 * NotifyDataSetChanged can be called from any thread. Each row shows the title, the local purchase
 * date, an image and a warranty line holding either an expiry date or a coloured status. A tap
 * does nothing for pending purchases, opens the certificate of accepted ones and opens the
 * purchase screen for the rest. A certificate is read from the Downloads folder, downloaded there
 * first if absent, or handed to a URL viewer if that fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Koush;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using RalviDor.Core;
using Java.IO;

namespace RalviDor.Droid2015
{
    public class PurchaseAdapter : AitAdapter<UserPurchase>, AdapterView.IOnItemClickListener
    {
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Binding runs on every call, recycled view or not, so each field is overwritten for
            // the new position.
            var purchase = Get(position);

            if (convertView == null)
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.purchase_list_item, parent, false);
            }

            ImageView productImage = ViewHolder.Get<ImageView>(convertView, Resource.Id.purchaseImage);
            TextView productTitle = ViewHolder.Get<TextView>(convertView, Resource.Id.purchaseProductTitle);
            TextView purchaseDate = ViewHolder.Get<TextView>(convertView, Resource.Id.purchaseDate);
            TextView warrantyStatus = ViewHolder.Get<TextView>(convertView, Resource.Id.warrantyStatus);
            productTitle.Text = purchase.ProductName;
            purchaseDate.Text = purchase.PurchaseDate.ToLocalTime().ToShortDate();
            SetWarrantyStatus(warrantyStatus, purchase);

            // With no image URL the ImageView is cleared, so a recycled row does not show the
            // previous purchase's image.
            if (!string.IsNullOrEmpty(purchase.ProductImage))
            { 
                productImage.SetUrlDrawable(purchase.ProductImage);
            }           
            else
            {
                productImage.SetUrlDrawable(null);
            }

            return convertView;
        }

        public override void NotifyDataSetChanged()
        {
            // Always posts to the main looper, so it may be called from any thread.
            new Handler(Looper.MainLooper).Post(base.NotifyDataSetChanged);
        }

        public void AddListItems(IEnumerable<UserPurchase> items)
        {
            // The list is changed on the UI thread, where GetView and clicks read it.
            new Handler(Looper.MainLooper).Post(() =>
            {
                foreach (UserPurchase purchase in items)
                {
                    AddListItem(purchase);
                }

                SortByPurchaseDate();
                // NotifyDataSetChanged is overridden to post, so the refresh is queued to run
                // after this block on the main looper.
                this.NotifyDataSetChanged();
            });
        }

        public void AddListItems(IEnumerable<PurchaseModel> items)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                foreach (PurchaseModel purchase in items)
                {
                    // Each model goes through the explicit conversion to UserPurchase, then the
                    // same upsert as the other overload.
                    AddListItem((UserPurchase)purchase);
                }

                SortByPurchaseDate();
                this.NotifyDataSetChanged();
            });
        }

        public void AddListItem(UserPurchase item)
        {
            // Upsert by ScanId: if items with ScanId 7 and 9 are held, a new ScanId 7 replaces the
            // old one in place and ScanId 12 is appended; order is fixed afterwards by
            // SortByPurchaseDate.
            int i = mItems.FindIndex(i2 => i2.ScanId == item.ScanId);
            if (i >= 0)
            {
                mItems[i] = item;
            }
            else
            {
                mItems.Add(item);
            }
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            var purchase = Get(position);
            var context = parent.Context;
            if (purchase.PurchaseStatus == PurchaseStatus.Pending)
                return;

            if (purchase.PurchaseStatus == PurchaseStatus.Accepted)
            {
                if (string.IsNullOrEmpty(purchase.Certificate))
                {
                    Toast.MakeText(context, Resource.String.purchase_certificate_is_missing, ToastLength.Long).Show();
                }
                else
                {
                    OpenCertificate(context, purchase.Certificate);
                }
            }
            else
            {
                // Any status other than Pending and Accepted, such as Rejected or Expired, opens
                // the purchase screen for this purchase id.
                var intent = new Intent(context, typeof(PurchaseActivity));
                intent.PutExtra("purchase_id", purchase.Id);

                context.StartActivity(intent);
            }
        }

        public bool Empty
        {
            get
            {
                return mItems == null || !mItems.Any();
            }
        }

        public void SortByPurchaseDate()
        {
            // OrderByDescending builds a new list, so mItems is replaced rather than sorted in
            // place; equal dates keep their previous order.
            mItems = mItems.OrderByDescending(i => i.PurchaseDate).ToList();
        }

        public void RemoveAll()
        {
            mItems.Clear();
            NotifyDataSetChanged();
        }

        private void SetWarrantyStatus(TextView view, UserPurchase purchase)
        {
            PurchaseStatus status = purchase.PurchaseStatus;
            var context = view.Context;
            var format = context.Resources.GetString(Resource.String.warranty_status_template);

            if (status == PurchaseStatus.Accepted || status == PurchaseStatus.Rejected)
            {
                // Expiry is the purchase date plus the manufacturer months, then the extended
                // months: with 24 and 12, the date shown is 36 months after purchase.
                var exDate = purchase.PurchaseDate.AddMonths(purchase.ManufacturerWarranty).AddMonths(purchase.ExtendedWarranty);
                view.Text = string.Format(format, exDate.ToShortDate());
            }
            else
            {
                var warrantyExpired = status == PurchaseStatus.Expired;
                var statusTextId = warrantyExpired ? Resource.String.warranty_status_expired : Resource.String.warranty_status_pending;
                var colorId = warrantyExpired ? Resource.Color.expired_date_color : Resource.Color.pending_date_color;

                Color color = context.Resources.GetColor(colorId);
                var statusText = context.Resources.GetString(statusTextId);

                var fullText = (string.Format(format, statusText));

                ISpannable str = new SpannableString(fullText);
                // Colours the last statusText.Length characters. With a 20-character text and a
                // 7-character status, characters 13 to 20 are coloured, which is the status word
                // when the template ends with its placeholder.
                str.SetSpan(new ForegroundColorSpan(color), fullText.Length - statusText.Length, fullText.Length, SpanTypes.ExclusiveExclusive);

                view.TextFormatted = str;
            }
        }

        private void OpenCertificate(Context context, string url)
        {
            var fileUri = new Uri(url);
            var fileName = Path.GetFileName(fileUri.LocalPath);
            // The certificate is stored in the public Downloads folder under the URL's file name,
            // so a later tap finds it and opens it directly.
            var resultFile = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory + "/" + Android.OS.Environment.DirectoryDownloads, fileName);

            if (resultFile.Exists())
            {
                OpenCertificate(context, resultFile);
                return;
            }

            Toast.MakeText(context, Resource.String.certificate_download_started, ToastLength.Short).Show();

            // The download blocks, so it runs on a pool thread, and opening the downloaded file
            // also happens on that thread.
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    using (var wc = new WebClient())
                    {
                        wc.DownloadFile(fileUri, resultFile.AbsolutePath);
                        OpenCertificate(context, resultFile);
                    }
                }
                catch (Exception e)
                {
                    // Any failure in downloading or opening falls back to a plain view intent on
                    // the URL.
                    OpenCertificateDefaultWay(context, url);
                }
            });
        }
        private void OpenCertificate(Context context, Java.IO.File file)
        {
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(file), "application/pdf");

            // MatchDefaultOnly limits the check to activities that accept the default category, as
            // StartActivity requires. If none match, a toast reports the error instead of
            // StartActivity throwing.
            var resolvedActivityList = context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            if (resolvedActivityList != null && resolvedActivityList.Count > 0)
            {
                context.StartActivity(intent);
            }
            else
            {
                OpenCertificateError(context);
            }
        }

        private void OpenCertificateError(Context context)
        {
            // Posted to the main looper because this can be reached from the download thread.
            new Handler(Looper.MainLooper).Post(() =>
            {
                Toast.MakeText(context, Resource.String.purchase_certificate_open_error, ToastLength.Short).Show();
            });
        }

        private void OpenCertificateDefaultWay(Context context, string url)
        {
            context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));

        }
    }
}
