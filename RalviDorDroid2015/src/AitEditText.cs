/*
 * Applies the asset font named by the custom ralvidor fontBoldCustom attribute to an AppCompat
 * text field. Without that attribute, or in the layout designer, the field keeps its default
 * typeface.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Util;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// The constructor reads the styled attribute, recycles the array, and only then loads the font
	/// file named in the attribute.
	/// </summary>
	public class AitEditText : AppCompatEditText
	{
		public AitEditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (IsInEditMode)
			{
				return;
			}

			var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ralvidor);
			string fontBoldCustom = a.GetString(Resource.Styleable.ralvidor_fontBoldCustom);
			a.Recycle();

			if (fontBoldCustom != null)
			{
				Typeface boldTypeface = Typeface.CreateFromAsset (context.Assets, fontBoldCustom);
				SetTypeface (boldTypeface, boldTypeface.Style);
			}
		}
	}
}
