/*
 * Shows a brand ambassador agent's feature screen built from the last stored authentication
 * response. OnCreate copies that response into mResponse, hides any open progress dialog, sets the
 * toolbar, then calls AssignCells. AssignCells builds one product-details container holding a
 * points-and-time cell and, when gifts exist, a gifts cell, and hands the merged cells to the list
 * view.
 */
using System.Collections.Generic;

using RalviDor.Core;

using Android.App;
using Android.OS;
using System.Text;
namespace RalviDor.Droid2015
{
    /// <summary>
    /// Activity baa features.
    /// </summary>
    [Activity(Label = "ActivityBAAFeatures")]
    public sealed class ActivityBAAFeatures : ProductInfoActivity
    {		
        /// <summary>
        /// The m response.
        /// </summary>
        AuthenticateResponse mResponse;
		
        /// <summary>
        /// The toolbar title.
        /// </summary>
        readonly string toolbarTitle = "Brand Ambassador Agent";
		
        /// <summary>
        /// Called when the activity is starting.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state.</param>
        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            // mResponse must be set before AssignCells runs, because AssignCells reads this field
            // rather than its argument and returns early when it is null.
            mResponse = AitApplication.LastAuthentication;
			
            RunOnUiThread (() => 
            {
                HideProgressDialog ();
            });
			
            InitToolbar ();
			
            AssignCells (this.mResponse?.ProductInfoCollection, false);
        }

        public override void InitToolbar ()
        {
            base.InitToolbar ();

            SupportActionBar.Title = toolbarTitle;
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
        }

        /// <summary>
        /// Assigns the cells.
        /// </summary>
        /// <param name="productInfoCollection">Product info collection.</param>
        /// <param name="expertDetailsMode">If set to <c>true</c> expert details mode.</param>
        public override void AssignCells (IEnumerable<ProductInfo> productInfoCollection, bool expertDetailsMode)
        {
            // With no stored authentication nothing is built and UpdateListView is not called.
            if (this.mResponse == null) {
                return;
            }

            List<ProductInfoCell> cells = new List<ProductInfoCell> ();

            var container = new ProductInfoContainer (ContainerType.ProductDetails);

            var points = getPoints(this.mResponse);

            // Index 0 requires ProductInfoCollection to hold at least one entry; that entry's
            // Timeout gives the remaining time and its Gifts list feeds the gifts cell.
            int time = this.mResponse.ProductInfoCollection[0].Timeout != 0 ? this.mResponse.ProductInfoCollection[0].Timeout : 00;

            // Name shows the points text, which is empty when no contest event exists, and Content
            // the two-digit time, so a Timeout of 5 shows as "05".
            var timeCell = new TextCell (new ProductInfo(){ Name = string.Format(this.BaseContext.GetString(Resource.String.label_points_number), points),Content = string.Format(this.BaseContext.GetString(Resource.String.time_remaining), getTimeout(time))}) {
                HideDivider = true,
                IsTimeText = true
            };
            container.AddCell (timeCell);

            if (this.mResponse.ProductInfoCollection[0].Gifts.Count != 0) {
                var gifts = new TextCell (new ProductInfo () { Name = this.BaseContext.GetString (Resource.String.gifts), Content = ConvertGifts(this.mResponse.ProductInfoCollection[0].Gifts) });
                container.AddCell (gifts);
            }

            // Merging flattens the container into cells, which UpdateListView then shows through a
            // new adapter.
            container.MergeTo (cells, true);

            UpdateListView (new ProductInfoAdapter (this.BaseContext), cells, false, productInfoCollection);
        }

        /// <summary>
        /// Returns the Points of the first reward event whose ActionType is CCFRContest, as text;
        /// later matches are ignored, and an empty list or no match gives an empty string.
        /// </summary>
        private string getPoints(AuthenticateResponse model) {
            string points = string.Empty;
                if (model.RewardEvents.Count != 0) {
                foreach (var item in model.RewardEvents) {
                if (item.ActionType == UserActionType.CCFRContest) {
                        points = item.Points.ToString();
                        return points;
                    }
                }
            }
            return points;

        }

        /// <summary>
        /// Joins gifts with newlines and drops the last one, so ["Cap", "Mug"] builds "Cap\nMug\n"
        /// and trimming leaves "Cap\nMug"; an empty list gives an empty string.
        /// </summary>
        public static string ConvertGifts(IList<string> gifts)
        {
            if (gifts.Count != 0) {
                StringBuilder response = new StringBuilder ();
                foreach (var item in gifts) {
                    response.Append (item + "\n");
                } 
                return response.ToString().Substring(0,response.ToString().Length - 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// Pads values below 10 with a leading zero: 7 gives "07", while 12 stays "12".
        /// </summary>
        private string getTimeout(int time){
            if (time < 10) {
                return "0" + time.ToString ();
            } 
            return time.ToString ();
        }
    }
}
