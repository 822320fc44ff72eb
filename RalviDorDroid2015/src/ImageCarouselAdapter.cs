/*
 * Feeds a view pager with one ImageView per product image or link item. A link shows its logo and
 * opens its content URL in a viewer. An image shows its content and, when it has an original,
 * opens that original full screen. OnImageSelected logs a view at most once per position until a
 * new list is assigned.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Koush;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Pages of the product's carousel images and image links. A tap opens a link, or the
    /// original of an image that has one; the first time a page is shown its view is logged.
    /// </summary>
    public class ImageCarouselAdapter : PagerAdapter
    {
        /// <summary>
        /// AssignImages replaces it with the list passed in, which is kept rather than copied.
        /// </summary>
        private List<ProductInfo> mImages = new List<ProductInfo>();
        /// <summary>
        /// Positions already logged; cleared with each new image list so the new pages log again.
        /// </summary>
        private readonly HashSet<int> mLoggedPositions = new HashSet<int>();

        public void AssignImages(List<ProductInfo> images)
        {
            mImages = images;
            mLoggedPositions.Clear();
            NotifyDataSetChanged();
        }

        public override int Count
        {
            get { return mImages.Count; }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
        {
            // Each page's object is its own ImageView, so a view matches only itself.
            return view == objectValue;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var image = mImages[position];
            // Link items show Logo and point at Content; other items use Content as the image URL.
            var isLink = image.TypeCode == ProductInfoType.LinksAndImages;
            var imageView = new ImageView(container.Context);
            imageView.SetScaleType(ImageView.ScaleType.FitCenter);
            UrlImageViewHelper.SetUrlDrawable(imageView, isLink ? image.Logo : image.Content);
            // Only links and images with an original react to taps.
            if (isLink || image.HasOrigImage)
            {
                imageView.Click += (sender, e) => OpenImage(container.Context, image, isLink);
            }
            container.AddView(imageView);
            return imageView;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            container.RemoveView((View)objectValue);
        }

        public void OnImageSelected(Context context, int position)
        {
            // HashSet.Add returns false for a position seen before, so each page logs once;
            // positions past the list are ignored.
            if (position < mImages.Count && mLoggedPositions.Add(position))
            {
                new ProductInfoReward(mImages[position].RewardEvents).LogAction(context, UserActionType.ViewImage, mImages[position], 0);
            }
        }

        private void OpenImage(Context context, ProductInfo image, bool isLink)
        {
            Intent intent;
            if (isLink)
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(image.Content));
                UserAction.Log(UserActionType.OpenLink, image.Content);
            }
            else
            {
                intent = new Intent(context, typeof(FullScreenImageActivity));
                intent.PutExtra("image_title", image.Name);
                // The original's URL puts _orig before the last dot, so a/b.jpg becomes
                // a/b_orig.jpg.
                intent.PutExtra("image_url", image.Content.Insert(image.Content.LastIndexOf('.'), "_orig"));
                UserAction.Log(UserActionType.ViewOriginalImage, image.Content);
            }
            context.StartActivity(intent);
        }
    }
}
