/*
 * A compat button that gets the same custom font attribute handling as AitTextView when inflated
 * from layout XML.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;

namespace RalviDor.Droid2015
{
	public class AitButton : AppCompatButton
	{
		public AitButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			AitTextView.ApplyCustomFont(this, context, attrs);
		}
	}
}
