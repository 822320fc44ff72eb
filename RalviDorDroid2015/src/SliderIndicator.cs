/*
 * Draws one dot per page of a ViewPager and keeps only the current page's dot selected.
 * SetViewPager builds the dots from the adapter's count at that moment and selects the current
 * item; later PageSelected events move the selection.
 */
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// One dot for each page of a pager; the dot of the selected page is selected.
    /// </summary>
    public class SliderIndicator : LinearLayout
    {
        public SliderIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetViewPager(ViewPager pager)
        {
            RemoveAllViews();
            for (int i = 0; i < pager.Adapter.Count; i++)
            {
                var dot = new ImageView(Context);
                dot.SetImageResource(Resource.Drawable.slider_dot);
                AddView(dot);
            }
            pager.PageSelected += (sender, e) => SelectDot(e.Position);
            SelectDot(pager.CurrentItem);
        }

        private void SelectDot(int position)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                // A position outside the dots leaves none selected.
                GetChildAt(i).Selected = i == position;
            }
        }
    }
}
