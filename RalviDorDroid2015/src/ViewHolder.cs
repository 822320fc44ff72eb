using Android.Views;

namespace RalviDor.Droid2015
{
	public static class ViewHolder
	{
		public static T Get<T>(View view, int id) where T : View
		{
			return view.FindViewById<T>(id);
		}

		/// <summary>
		/// The points badge the view sits in.
		/// </summary>
		public static BadgeContainer GetBadgeContainer(this View view)
		{
			while (view != null && !(view is BadgeContainer))
			{
				view = view.Parent as View;
			}
			return (BadgeContainer)view;
		}
	}
}
