/*
 * Lists the names of the brands the service returns. OnCreate requests them behind a progress
 * dialog. ShowBrands builds the names before switching to the UI thread, and on an error the
 * progress dialog is hidden and an alert shown.
 */
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// The brands the service works with, from the main menu.
	/// </summary>
	[Activity]
	public class WeWorkWithActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.we_work_with);
			InitToolbar();
			SupportActionBar.SetTitle(Resource.String.we_work_with);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			ShowProgressDialog();
			ReportModel.GetBrands(ShowBrands, response =>
			{
				HideProgressDialog();
				Alert(Resource.String.we_work_with, response.GetLocalizableErrorMessage());
			});
		}

		void ShowBrands(BrandsResponse response)
		{
			// A response with no brands shows an empty list.
			var names = (response.Brands ?? Enumerable.Empty<Brand>()).Select(b => b.Name).ToList();
			RunOnUiThread(() =>
			{
				HideProgressDialog();
				FindViewById<ListView>(Resource.Id.brands_list).Adapter = new ArrayAdapter<string>(this, Resource.Layout.item_brand, names);
			});
		}
	}
}
