/*
 * A compat text view whose static ApplyCustomFont reads the fontBoldCustom attribute and sets the
 * typeface loaded from that asset path; AitButton calls it too.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Widget;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// A text view with the custom bold font of its fontBoldCustom attribute, as AitEditText.
	/// </summary>
	public class AitTextView : AppCompatTextView
	{
		public AitTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			ApplyCustomFont(this, context, attrs);
		}

		public static void ApplyCustomFont(TextView view, Context context, IAttributeSet attrs)
		{
			// In the layout editor preview the custom font is not applied.
			if (view.IsInEditMode)
			{
				return;
			}

			var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ralvidor);
			string fontBoldCustom = a.GetString(Resource.Styleable.ralvidor_fontBoldCustom);
			// The typed array is recycled as soon as the string is read, since nothing else is
			// needed from it.
			a.Recycle();

			// Without the attribute the view keeps its theme font.
			if (fontBoldCustom != null)
			{
				Typeface boldTypeface = Typeface.CreateFromAsset(context.Assets, fontBoldCustom);
				view.SetTypeface(boldTypeface, boldTypeface.Style);
			}
		}
	}
}
