/*
 * Shows the last authentication's product name and the contact from the first product info item
 * that has a GDTI name, with a button on to the product information screen.
 */
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Koush;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The last authentication of a product traced to its source (valid source, GDTI): who traced
    /// it and how to reach them, and a way on to the product's information.
    /// </summary>
    [Activity]
    public class GdtiActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_gdti);
            InitToolbar();

            // LastAuthentication must be set before this activity starts; it is read without a
            // null check.
            var response = AitApplication.LastAuthentication;
            FindViewById<TextView>(Resource.Id.productName).Text = response.ProductName;
            // A null collection or no item with gdti_Name leaves the contact views as the layout
            // defines them.
            var contact = response.ProductInfoCollection?.FirstOrDefault(pi => pi.gdti_Name != null);
            if (contact != null)
            {
                FindViewById<TextView>(Resource.Id.gdtiName).Text = contact.gdti_Name;
                FindViewById<TextView>(Resource.Id.gdtiTitle).Text = contact.gdti_Title;
                FindViewById<TextView>(Resource.Id.gdtiCompany).Text = contact.gdti_Company;
                FindViewById<TextView>(Resource.Id.gdtiEmail).Text = contact.gdti_Email;
                FindViewById<TextView>(Resource.Id.gdtiPhone).Text = contact.gdti_Phone;
                FindViewById<TextView>(Resource.Id.gdtiDescription).Text = contact.gdti_Description;
                // The photo is loaded from the contact's URL; the other fields are set as given,
                // nulls included.
                UrlImageViewHelper.SetUrlDrawable(FindViewById<ImageView>(Resource.Id.gdtiPhoto), contact.gdti_Photo);
            }
            // The button is wired whether or not a contact was found.
            FindViewById(Resource.Id.productInfoBtn).Click += (sender, e) => StartActivity(typeof(ProductInfoActivity));
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetTitle(Resource.String.gdti_title);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }
    }
}
