/*
 * Feeds a ViewPager with one ImageView per image address held in Images, loading each picture
 * through UrlImageViewHelper. The pager creates and removes pages on demand. AddImage and
 * RemoveImage edit the list, tell the pager to refresh and then raise ImageCountChanged with the
 * new count. ImageViewInitialized lets a listener hook each newly created view.
 */
using Android.Support.V4.View;
using Android.Views;
using Java.Lang;
using Koush;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;

namespace RalviDor.Droid2015
{
    public class SimpleImageAdapter : PagerAdapter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleImageAdapter"/> class.
        /// </summary>
        public SimpleImageAdapter()
        {
            // Starts empty so AddImage and Empty work before any other list is assigned.
            Images = new List<string>();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the images.
        /// </summary>
        /// <value>
        /// The images.
        /// </value>
        public IList<string> Images { get; set; }

        /// <summary>
        /// Raised after each add or successful remove, carrying the updated Count.
        /// </summary>
        public event EventHandler<int> ImageCountChanged;

        public event EventHandler<View> ImageViewInitialized; 
        #endregion

        #region implemented abstract members of PagerAdapter

        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
        {
            // The ImageView itself is the page key returned by InstantiateItem, so matching is by
            // reference.
            return view == ((ImageView) objectValue);
        }

        public override int Count
        {
            get
            {
                // A null list reports zero pages instead of throwing.
                if (Images != null)
                    return Images.Count;
                else
                    return 0;
            }
        }

        //this is where we must class the image bound to the adapter
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // The view is added to the container before it is returned, as the pager expects, and
            // subscribers see it only after it has been added.
            string url = Get(position);
            var imageView = new ImageView(container.Context);
            imageView.SetScaleType(ImageView.ScaleType.FitCenter);
            UrlImageViewHelper.SetUrlDrawable(imageView, url);

            container.AddView(imageView);
            if (ImageViewInitialized != null)
                ImageViewInitialized(this, imageView);

            return imageView;
        }

        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            var imageView = (string)objectValue;
            var index = Images.IndexOf(imageView);

            if (index < 0)
                return PositionNone;

            return index;
        }

        public void AddImage(string imageUri)
        {
            Images.Add(imageUri);
            NotifyDataSetChanged();
            InvokeImageCountChanged();
        }

        public void RemoveImage(int position)
        {
            // Positions at or beyond Count are ignored, and the list and listeners are left
            // untouched.
            if (position < Count)
            {
                Images.RemoveAt(position);
                NotifyDataSetChanged();
                InvokeImageCountChanged();
            }
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            // Removes the ImageView created for this page; the image list itself is not changed.
            container.RemoveView((View)objectValue);
        }

        public bool Empty
        {
            // Reads the list directly, so unlike Count it needs Images to be non-null.
            get { return !Images.Any(); }
        }
        #endregion

        public string Get(int position)
        {
            return Images[position];
        }

        private void InvokeImageCountChanged()
        {
            if (ImageCountChanged != null)
                ImageCountChanged(this, Count);
        }
    }
}
