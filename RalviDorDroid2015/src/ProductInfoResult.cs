/*
 * Builds the rows of a product information list. Each ProductInfoCell subclass reports a CellType
 * and priority and fills a row view in GetView. Several cells log user actions through a shared
 * ProductInfoReward. Cells that refill recycled views record themselves with Bind, so the next
 * cell bound to that view can remove the previous cell's handlers. The nutrition cell builds its
 * nutrient rows once, and its seek bar sets a serving factor that rescales every row. Description
 * and rating requests show a progress dialog, and their callbacks return to the UI thread to hide
 * it and show the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalviDor.Core;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using FuzzyString;
using Android.Text.Style;
using StickyList.Headers;
using Android.Locations;
using AndroidApplication = Android.App.Application;
using Java.Lang;
using Koush;
using System.Runtime.CompilerServices;
namespace RalviDor.Droid2015
{
	public class ImageCell : ProductInfoCell
	{
		private ProductInfo mImageInfo;

		public override CellType Type
		{
			get
			{
				if (Container != ContainerType.ProductDetails)
				{
					return CellType.Image;
				}
				return CellType.ImageProductDetails;
			}
		}

		/// <summary>
		/// Uses the image's own expert id when it has one, and otherwise the base value of 0.
		/// </summary>
		public override long ExpertId
		{
			get
			{
				return mImageInfo.ExpertId ?? base.ExpertId;
			}
		}

		private string ImageTitle
		{
			get
			{
				return mImageInfo.Name;
			}
		}

		private string ImageUrl
		{
			get
			{
				return mImageInfo.Content;
			}
		}

		private string OriginImageUrl
		{
			get
			{
				// Generate origin URL: .../name_235x367.jpeg
				// -> .../name_235x367_orig.jpeg
				string url = ImageUrl;
				// LastIndexOf finds the last dot, so "_orig" goes just before the extension even
				// when a dot also appears earlier in the path. The URL is expected to contain a
				// dot.
				int dotIndex = url.LastIndexOf(".", StringComparison.Ordinal);
				return url.Insert(dotIndex, "_orig");
			}
		}

		/// <summary>
		/// The cell's reward badge and logged actions come from the image's reward events.
		/// </summary>
		public ImageCell(ProductInfo imageInfo) : base(imageInfo.RewardEvents)
		{
			mImageInfo = imageInfo;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = LayoutInflater.From(parent.Context).Inflate(LayoutResourceId, parent, false);
			}
			Reward.AssignAndUpdateBadge(convertView);
			ImageView imageView = ViewHolder.Get<ImageView>(convertView, Resource.Id.image);
			TextView titleView = ViewHolder.Get<TextView>(convertView, Resource.Id.imageTitleView);
			View viewOriginalImage = ViewHolder.Get<View>(convertView, Resource.Id.viewOriginalImage);
			
			int imageResId;
			// A value that parses as an integer is treated as a local drawable resource id. Any
			// other value is loaded as a URL by UrlImageViewHelper.
			if(Int32.TryParse(ImageUrl, out imageResId)){
				// is image resource id.
				imageView.SetImageResource(imageResId);
			}else{
                UrlImageViewHelper.SetUrlDrawable(imageView, ImageUrl);
            }
            
			titleView.Text = ImageTitle;

			// Taking off the handler of the cell that used this view before keeps a recycled view
			// from collecting handlers, which would open several full images per tap.
			var boundCell = Bind(viewOriginalImage) as ImageCell;
			if (boundCell != null)
				viewOriginalImage.Click -= boundCell.ViewOriginalImage;
			// The button is shown and given this cell's handler only when the image has an
			// original. Otherwise it is hidden, and its old handler has already been removed
			// above.
			if (mImageInfo.HasOrigImage)
			{
				viewOriginalImage.Visibility = ViewStates.Visible;
				viewOriginalImage.Click += ViewOriginalImage;
			}
			else
			{
				viewOriginalImage.Visibility = ViewStates.Gone;
			}

			UpdateDividerVisibility(convertView);

			// Logs ViewImage, which comes from UserAction for image types, on the first draw.
			// Later draws log only if the reward has an event for it.
			LogActionIfNeeded(parent.Context, mImageInfo);

			return convertView;
		}

		private void ViewOriginalImage(object sender, EventArgs e)
		{
			// The sender's context is used to start the activity, so the cell needs no stored
			// context.
			Context context = (sender as View).Context;

			Intent fullImageIntent = new Intent(context, typeof(FullScreenImageActivity));
			Bundle fullImageData = new Bundle();
			fullImageData.PutString("image_title", ImageTitle);
			// Passes the "_orig" URL rather than the displayed one, under the extra keys
			// "image_title" and "image_url".
			fullImageData.PutString("image_url", OriginImageUrl);
			fullImageIntent.PutExtras(fullImageData);
			context.StartActivity(fullImageIntent);

			LogActionIfNeeded(context, UserActionType.ViewOriginalImage, mImageInfo);
		}

		private int LayoutResourceId
		{
			get
			{
				// The product-details container uses the older layout. Every other container uses
				// the standard image layout.
				return Type == CellType.ImageProductDetails ? Resource.Layout.product_info_image_old : Resource.Layout.product_info_image;
			}
		}
	}

	/// <summary>
	/// Shows nutrition values scaled to a chosen share of the package, plus a tappable ingredient
	/// list. The seek bar, title and row list are captured from the first inflated view only.
	/// </summary>
	public class NutritionInfoCell : ProductInfoCell
	{
		private ProductInfo mProductInfo;
		private NutritionInfoModel mNutritionInfo;
		private AitSeekBar mSeekBar;
		private TextView mSeekTitle;
		private List<NutritionStuffCell> mNutritionStuffCells;
		private BaseActivity mContext;

		public override CellType Type
		{
			get { return CellType.NutritionInfo; }
		}

		/// <summary>
		/// Amount chosen on the seek bar, in package units. For example, progress 30 with
		/// PackageValue 500 gives 0.3 × 500 = 150.
		/// </summary>
		private float ServingCount 
		{
			get
			{
				float progress = mSeekBar.Progress / 100f;
				return mNutritionInfo.PackageValue * progress;
			}
		}

		/// <summary>
		/// Number of servings in the chosen amount. Continuing the example, 150 / ServingSize 50
		/// gives 3, and every row's values are multiplied by 3.
		/// </summary>
		private float ServingK 
		{
			get { return ServingCount / mNutritionInfo.ServingSize; }
		}

		public NutritionInfoCell(ProductInfo productInfo) : base(productInfo.RewardEvents)
		{
			mProductInfo = productInfo;
			mNutritionInfo = productInfo.NutritionInfo;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// The children, their handlers and the seek bar are set up only on first inflation. A
			// reused view keeps the state it already has.
			if (convertView == null)
			{
				mContext = parent.Context as BaseActivity;
				convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.product_info_nutrition_info, parent, false);
				Reward.AssignAndUpdateBadge(convertView);
				mSeekBar = ViewHolder.Get<AitSeekBar>(convertView, Resource.Id.seekBarQuantity);
				mSeekTitle = ViewHolder.Get<TextView>(convertView, Resource.Id.seekTitleView);
				ViewHolder.Get<View>(convertView, Resource.Id.decreaseQuantity).Click += ChangeQuantity;
				ViewHolder.Get<View>(convertView, Resource.Id.increaseQuantity).Click += ChangeQuantity;
				ViewGroup cellsContainer = ViewHolder.Get<ViewGroup>(convertView, Resource.Id.nutritionStuffsContainer);
				AddNutritionStuffCells(cellsContainer);
				// When there are no ingredients, the header is hidden inside the call and the
				// ingredient view is hidden here.
				if (!AddNutritionIngerientsCell(ViewHolder.Get<TextView>(convertView, Resource.Id.ingredientsHeader)))
				{
					ViewHolder.Get<TextView>(convertView, Resource.Id.ingredientsView).Visibility = ViewStates.Gone;
				}
				// The handler is attached before the starting progress is assigned, so a change
				// event raised by that assignment already updates the title and rows.
				mSeekBar.AitProgressChanged += OnProgressChanged;
				// Starts at one serving. With ServingSize 50 and PackageValue 500, 50/500×100 =
				// 10, so ServingK is 1. The int cast truncates: 33/500×100 = 6.6 becomes 6.
				mSeekBar.Progress = (int)(mNutritionInfo.ServingSize / mNutritionInfo.PackageValue * 100);
			}
			LogActionIfNeeded(parent.Context, mProductInfo);
			return convertView;
		}

		private void ChangeQuantity(object sender, EventArgs e)
		{
			// Both buttons share this handler. The button's id picks the direction, and each tap
			// moves one percent.
			if ((sender as View).Id == Resource.Id.decreaseQuantity)
				mSeekBar.Progress--;
			else
				mSeekBar.Progress++;
		}

		private void OnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
		{
			UpdateTitle(ServingCount);
			UpdateStuffCells(ServingK);
		}

		private void UpdateTitle(float servingCount)
		{
			// With progress 30, a count of 150 and a unit of "ml", this shows "30% (150ml)". The
			// format "0.##" drops trailing zeros and keeps at most two decimals.
			mSeekTitle.Text = string.Format("{0}% ({1:0.##}{2})", mSeekBar.Progress, servingCount, mNutritionInfo.PackageUnit);
		}

		private void AddNutritionStuffCells(ViewGroup container)
		{
			// Rows are added in this order: the header, then energy, then each top-level nutrient
			// followed by its direct children. The header is not put in the update list because it
			// has no values.
			StuffHeaderCell.Create(container);
			mNutritionStuffCells = new List<NutritionStuffCell>();
			StuffEnergyCell energyCell = StuffEnergyCell.Create(container, mNutritionInfo.DjServingEnergy, mNutritionInfo.CaloriesServingEnergy);
			mNutritionStuffCells.Add(energyCell);
			foreach (StuffModel stuff in mNutritionInfo.Stuffs)
			{
				AddNutritionStuffCell(stuff, container, false);
				if (stuff.Stuffs != null)
				{
					foreach (StuffModel childrenStuff in stuff.Stuffs)
					{
						// Child nutrients get the child layout without a top margin. Only one
						// level of nesting is walked.
						AddNutritionStuffCell(childrenStuff, container, true);
					}
				}
			}
		}

		private void AddNutritionStuffCell(StuffModel stuff, ViewGroup container, bool child)
		{
			// Passes GetStuffDesc so a tap on the row requests that nutrient's description.
			mNutritionStuffCells.Add(StuffCell.Create(stuff, container, GetStuffDesc, child));
		}

		private bool AddNutritionIngerientsCell(TextView container)
		{
			SpannableStringBuilder builder = new SpannableStringBuilder();
			foreach (IngredientModel ingredient in mNutritionInfo.Ingredients)
			{
				string text = ingredient.Name;

				if (ingredient.IsNano)
				{
					// For example, name "Salt" marked nano with value "2%" becomes "Salt (nano)
					// (2%)". An empty value or the text "undefined" adds nothing.
					text = string.Format("{0} (nano)", text);
				}

				if (!string.IsNullOrWhiteSpace(ingredient.Value) && ingredient.Value != "undefined")
				{
					text = string.Format("{0} ({1})", text, ingredient.Value);
				}

				SpannableString ssb = new SpannableString(text);
				MyClickableSpan myClickableSpan = new MyClickableSpan();
				// Allergens are drawn red, and all other ingredients use the app's green colour.
				myClickableSpan.LabelColor = ingredient.IsAllergen ? Color.Red : container.Context.Resources.GetColor(Resource.Color.colorAitGreen);
				// Each foreach iteration has its own ingredient variable, so every span opens the
				// description of its own ingredient.
				myClickableSpan.Click += v => GetIngredientDesc(ingredient);
				ssb.SetSpan(myClickableSpan, 0, text.Length, SpanTypes.ExclusiveExclusive);
				builder.Append(ssb);
				builder.Append(", ");
			}
			if (builder.Length() > 0)
			{
				// Removes the separator added after the last ingredient.
				builder.Delete(builder.Length() - ", ".Length, builder.Length());
				container.TextFormatted = builder;
				// ClickableSpan taps are only delivered when the TextView has a
				// LinkMovementMethod.
				container.MovementMethod = new LinkMovementMethod();
				return true;
			}
			else
			{
				container.Visibility = ViewStates.Gone;
				return false;
			}
		}

		private void UpdateStuffCells(float servingK)
		{
			mNutritionStuffCells.ForEach(ns => ns.UpdateView(servingK));
		}

		/// <summary>
		/// Sets the app language on the model before the request, then shows the progress dialog
		/// until one of the callbacks hides it.
		/// </summary>
		private void GetStuffDesc(StuffModel stuff)
		{
			mContext.ShowProgressDialog();
			stuff.Language = mContext.AitApplication.Language;
			stuff.GetDescription(GetStuffDescSuccess, GetDescError);
		}

		private void GetIngredientDesc(IngredientModel ingredient)
		{
			mContext.ShowProgressDialog();
			ingredient.Language = mContext.AitApplication.Language;
			ingredient.GetDescription(GetIngredientDescSuccess, GetDescError);
		}

		private void GetIngredientDescSuccess(IngredientResponse response)
		{
			// Dialog and alert calls are posted to the UI thread with RunOnUiThread. The
			// description is stored through UpdateOrInsert before it is shown.
			mContext.RunOnUiThread(() =>
			{
				IngredientDescription.UpdateOrInsert(response.Ingredient);
				mContext.HideProgressDialog();
				mContext.Alert(response.Ingredient.Name, response.Ingredient.Description);
			});
		}

		private void GetStuffDescSuccess(StuffResponse response)
		{
			mContext.RunOnUiThread(() =>
			{
				StuffDescription.UpdateOrInsert(response.Stuff);
				mContext.HideProgressDialog();
				mContext.Alert(response.Stuff.Name, response.Stuff.Description);
			});
		}
		/// <summary>
		/// Shared by nutrient and ingredient requests. It hides the dialog and shows the response's
		/// localizable error.
		/// </summary>
		private void GetDescError(BaseResponse response)
		{
			mContext.RunOnUiThread(() =>
			{
				mContext.HideProgressDialog();
				mContext.Alert(Resource.String.alert_title_error, response.GetLocalizableErrorMessage());
			});
		}
	}

	/// <summary>
	/// Base for one nutrient row. Initilize must run before mNameView and mValueView are used, and
	/// each Create method calls it first.
	/// </summary>
	public abstract class NutritionStuffCell
	{
		protected TextView mNameView;
		protected TextView mValueView;
		public abstract void UpdateView(float servingK);

		public View Initilize(ViewGroup container, bool child)
		{
			View view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.product_info_nutrition_stuff, container, false);
			if (child)
			{
				// A child row drops its top margin so it sits close under its parent. This happens
				// only when the inflated view has LinearLayout parameters.
				LinearLayout.LayoutParams layoutParams = view.LayoutParameters as LinearLayout.LayoutParams;
				if (layoutParams != null)
				{
					layoutParams.TopMargin = 0;
					view.LayoutParameters = layoutParams;
				}
			}
			mNameView = view.FindViewById<TextView>(Resource.Id.nameView);
			mValueView = view.FindViewById<TextView>(Resource.Id.valueView);
			container.AddView(view);
			return view;
		}
	}

	public class StuffCell : NutritionStuffCell
	{
		private StuffModel mModel;

		public static StuffCell Create(StuffModel model, ViewGroup container, Action<StuffModel> clickAction, bool child)
		{
			StuffCell cell = new StuffCell();
			// The handler reads cell.mModel when tapped, not when attached, so setting the model
			// on the next line is still in time. A null action makes taps do nothing.
			cell.Initilize(container, child).Click += (object sender, EventArgs e) =>
			{
				if (clickAction != null)
					clickAction(cell.mModel);
			};
			cell.mModel = model;
			cell.mNameView.Text = model.Name;
			return cell;
		}

		public StuffCell()
		{
        }

		public override void UpdateView(float servingK)
		{
			// The model turns the factor into text, given the gram and milligram unit names from
			// resources.
			mValueView.Text = string.Format("{0}", mModel.GetQuantityText(servingK, mValueView.Context.Resources.GetString(Resource.String.stuffs_unit_G),
				mValueView.Context.Resources.GetString(Resource.String.stuffs_unit_MG)));
		}
	}

	public class StuffHeaderCell : NutritionStuffCell
	{
		public static StuffHeaderCell Create(ViewGroup container)
		{
			StuffHeaderCell cell = new StuffHeaderCell();
			// The header row is inflated like any other row but with a transparent background, and
			// it shows fixed column titles.
			cell.Initilize(container, false).SetBackgroundColor(Color.Transparent);
			cell.AddHeader();
			return cell;
		}

		private void AddHeader()
		{
			mNameView.SetText(Resource.String.product_info_stuff_header);
			mValueView.SetText(Resource.String.product_info_value_header);
		}

		public override void UpdateView(float servingK)
		{
		}
	}

	public class StuffEnergyCell : NutritionStuffCell
	{
		public float? DjServingEnergy { get; set; }
		public float? CaloriesServingEnergy { get; set; }

		public static StuffEnergyCell Create(ViewGroup container, float? djServingEnergy, float? caloriesServingEnergy)
		{
			StuffEnergyCell cell = new StuffEnergyCell();
			cell.Initilize(container, false);
			cell.mNameView.SetText(Resource.String.product_info_energy);
			cell.DjServingEnergy = djServingEnergy;
			cell.CaloriesServingEnergy = caloriesServingEnergy;
			return cell;
		}

		/// <summary>
		/// For example, DjServingEnergy 1000 and CaloriesServingEnergy 239 at factor 1.5 show as
		/// 1500 and 358.5 with the kJ and kcal unit names from resources.
		/// </summary>
		public override void UpdateView(float servingK)
		{
			Context context = mNameView.Context;
			// Without energy values the row keeps no amount.
			if (DjServingEnergy == null || CaloriesServingEnergy == null)
				return;
			float dj = DjServingEnergy.Value * servingK;
			float calories = CaloriesServingEnergy.Value * servingK;
			mValueView.Text = string.Format("{0:0.##} {1} ({2:0.##} {3})", dj, context.GetString(Resource.String.stuffs_unit_kj),
				calories, context.GetString(Resource.String.stuffs_unit_kcal));
		}
	}

	/// <summary>
	/// A span with its own colour and no underline that forwards taps to the Click delegate, if one
	/// is set.
	/// </summary>
	public class MyClickableSpan : ClickableSpan
	{
		public Action<View> Click;
		public Color LabelColor;

		public override void UpdateDrawState(TextPaint ds)
		{
			ds.Color = LabelColor;
			// Turns off the underline that ClickableSpan draws by default.
			ds.UnderlineText = false;
		}

		public override void OnClick(View widget)
		{
			if (Click != null)
				Click(widget);
		}
	}

	public class ProductDetailsCell : ProductInfoCell
	{
		public override CellType Type
		{
			get { return CellType.ProductDetails; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.product_info_product_details, parent, false);
			}
			return convertView;
		}
	}

	/// <summary>
	/// Common state for all rows: the container kind, the reward that logs actions and shows a
	/// badge, divider visibility, and whether a first view has been logged.
	/// </summary>
	public abstract class ProductInfoCell
	{
		public ContainerType Container { get; set; }
		public ProductInfoReward Reward { get; set; }
		public bool HideDivider { get; set; }
		public bool Logged { get; set; }
		public abstract CellType Type { get; }
		public virtual long ExpertId { get { return 0; } }
		/// <summary>
		/// True only inside the ProductInsight or ProductDetails containers.
		/// </summary>
		public virtual bool IsProductInfo { get { return Container == ContainerType.ProductInsight || Container == ContainerType.ProductDetails; } }
		public virtual int Priority { get { return PriorityForCell(Type); } }
		public virtual List<RewardEventModel> RewardEvents { get { return null; } }

		public UserActionType UserAction 
		{ 
			// Image rows log ViewImage, and every other type logs ViewLabel.
			get { return (Type == CellType.Image || Type == CellType.ImageProductDetails) ? UserActionType.ViewImage : UserActionType.ViewLabel; }
		}

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		// The cell whose handlers a row's view carries, so that the cell a recycled view is bound
		// to next can take them off.
		private static readonly ConditionalWeakTable<View, ProductInfoCell> sBoundCells = new ConditionalWeakTable<View, ProductInfoCell>();

		/// <summary>
		/// Records this cell as the one whose handlers the view carries, and returns the cell that
		/// carried them before, if any.
		/// </summary>
		protected ProductInfoCell Bind(View view)
		{
			ProductInfoCell boundCell;
			// TryGetValue leaves boundCell null for a view not seen before. If the same cell binds
			// the view again, it gets itself back, removes its handler, and then re-adds it.
			sBoundCells.TryGetValue(view, out boundCell);
			sBoundCells.AddOrUpdate(view, this);
			return boundCell;
		}

		/// <summary>
		/// Each constructor builds the reward from what it is given: nothing, one event, or a list.
		/// </summary>
		protected ProductInfoCell()
		{
			Reward = new ProductInfoReward();
		}

		protected ProductInfoCell(RewardEventModel rewardEvent)
		{
			Reward = new ProductInfoReward(rewardEvent);
		}

		protected ProductInfoCell(List<RewardEventModel> rewardEvents)
		{
			Reward = new ProductInfoReward(rewardEvents);
		}

		/// <summary>
		/// The values do not follow enum order. ProductDetails (8) and ChainOfCustody (9) fall
		/// between ScanDatabar (5) and the default (11). Certificate through SocialButton take 100
		/// to 103.
		/// </summary>
		public int PriorityForCell(CellType cellType)
		{
			switch (cellType)
			{
				case CellType.Text:
					return 1;
				case CellType.ImageCarousel:
					return 2;
				case CellType.ActionButtons:
					return 3;
				case CellType.AuthenticationStatus:
					return 4;
				case CellType.ScanDatabar:
					return 5;
				case CellType.Certificate:
					return 100;
				case CellType.NutritionInfo:
					return 101;
				case CellType.Rating:
					return 102;
				case CellType.SocialButton:
					return 103;
				case CellType.ProductDetails:
					return 8;
				case CellType.ChainOfCustody:
					return 9;
				default:
					return 11;
			}
		}

		public void UpdateDividerVisibility(View rootView)
		{
			View divider = ViewHolder.Get<View>(rootView, Resource.Id.dividerView);
			// Layouts without a divider view are left alone.
			if (divider != null)
			{
				divider.Visibility = HideDivider ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		public void LogActionIfNeeded(Context context, ProductInfo productInfo)
		{
			LogActionIfNeeded(context, UserAction, productInfo);
		}

		public void LogActionIfNeeded(Context context, UserActionType actionType, ProductInfo productInfo)
		{
			LogActionIfNeeded(context, actionType, productInfo, 0);
		}

		public void LogActionIfNeeded(Context context, UserActionType actionType, ProductInfo productInfo, int videoPercent)
		{
			// The first call always logs and sets Logged. After that, a call logs only if the
			// reward has an event for that action. For example, redrawing an image row does not
			// log ViewImage again unless the reward has an event for it.
			if (!Logged || Reward.HasEventWithAction(actionType))
			{
				Reward.LogAction(context, actionType, productInfo, videoPercent);
				Logged = true;
			}
		}
	}

	public class ProductNameCell : ProductInfoCell
	{
		private string mProductName;

		public override CellType Type
		{
			get { return CellType.ProductName; }
		}

		public ProductNameCell(string productName)
		{
			mProductName = productName;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.product_info_product_name, parent, false);
			}
			(convertView as TextView).Text = mProductName;
			return convertView;
		}
	}

	/// <summary>
	/// Lets the user submit a star rating once and then shows the average. Its views and context
	/// are captured from the first inflated view.
	/// </summary>
	public class RatingCell : ProductInfoCell
	{
		private BaseActivity mContext;
		private long mScanId;
		private string mBarcode;
		private RatingBar mRatingBar;
		private View mRatingButton;
		private TextView mRatingText;

		public override CellType Type
		{
			get { return CellType.Rating; }
		}

		public RatingCell(long scanId, string barcode, RewardEventModel rewardEvent) : base(rewardEvent)
		{
			mScanId = scanId;
			mBarcode = barcode;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.product_info_rating, parent, false);
				Reward.AssignAndUpdateBadge(convertView, Resource.Id.linearLayout);
				mContext = parent.Context as BaseActivity;
				mRatingBar = ViewHolder.Get<RatingBar>(convertView, Resource.Id.ratingBar);
				mRatingButton = ViewHolder.Get<View>(convertView, Resource.Id.ratingButton);
				mRatingText = ViewHolder.Get<TextView>(convertView, Resource.Id.ratingText);
				mRatingButton.Click += Rate;
			}
			return convertView;
		}

		private void Rate(object sender, EventArgs e)
		{
			float rating = mRatingBar.Rating;
			// A rating under one star sends no request and asks the user to pick one.
			if (rating < 1)
			{
				mContext.Alert(Resource.String.product_info_rating_title, Resource.String.product_info_rating_select_message);
				return;
			}
			RatingModel model = new RatingModel();
			model.ScanId = mScanId;
			model.Barcode = mBarcode;
			model.Rating = rating;
			mContext.ShowProgressDialog();
			model.Rate(PostRatingSuccess, PostRatingError);
		}

		private void PostRatingSuccess(RatingResponse response)
		{
			// Logs RateProduct without product info before switching to the UI thread.
			LogActionIfNeeded(mContext, UserActionType.RateProduct, null);
			mContext.RunOnUiThread(() => 
			{
				mContext.HideProgressDialog();
				ShowAverageRating(response.CommonRating);
			});
		}

		private void PostRatingError(BaseResponse response)
		{
			mContext.RunOnUiThread(() =>
			{
				mContext.HideProgressDialog();
                mContext.Alert(Resource.String.product_info_rating_title, response.GetLocalizableErrorMessage());
				// The average from the error response is shown as well, so the bar becomes
				// read-only either way.
				ShowAverageRating(response.CommonRating);
			});
		}

		private void ShowAverageRating(float rating)
		{
			mRatingButton.GetBadgeContainer().Visibility = ViewStates.Gone;
			// The format "#.#" keeps at most one decimal, so 3.46 shows as "3.5" after the
			// localized label.
			mRatingText.Text = string.Format("{0} {1:#.#}", mContext.Resources.GetString(Resource.String.product_info_average_rating), rating);
			mRatingText.Visibility = ViewStates.Visible;
			// IsIndicator makes the bar display-only, which stops a second rating.
			mRatingBar.IsIndicator = true;
		}
	}

	public class ScanDatabarCell : ProductInfoCell
	{
		public override CellType Type
		{
			get { return CellType.ScanDatabar; }
		}

		private string mBrand;
		public ScanDatabarCell(string brand)
		{
			mBrand = brand;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				Context context = parent.Context;
				convertView = LayoutInflater.From(context).Inflate(Resource.Layout.product_info_scan_databar, parent, false);
				TextView scanMessage = ViewHolder.Get<TextView>(convertView, Resource.Id.scanTitle);
				string scan = context.Resources.GetString(Resource.String.product_info_databar_scan_part1);
				string databar = context.Resources.GetString(Resource.String.product_info_databar_scan_part2);
				// The message is built as first text part, brand, second text part, joined with
				// spaces.
				scanMessage.Text = string.Format("{0} {1} {2}", scan, mBrand, databar);
			}
			return convertView;
		}
	}

	/// <summary>
	/// Shows a title and content text. Link content is linkified and its taps are logged, and time
	/// text gets a large highlighted style.
	/// </summary>
	public class TextCell : ProductInfoCell
	{
		private ProductInfo mProductInfo;
		public bool IsTimeText { get; set; }
        public static long? ScanId { get; set; }
		public TextCell(ProductInfo productInfo) : base(productInfo.RewardEvents)
		{
			mProductInfo = productInfo;
		}

		public override CellType Type
		{
			get
			{
				if (Container != ContainerType.ProductDetails)
				{
					return CellType.Text;
				}
				return CellType.TextProductDetails;
			}
		}

		public override long ExpertId
		{
			get
			{
				return mProductInfo.ExpertId ?? base.ExpertId;
			}
		}

		public override int Priority
		{
			get
			{
				if (mProductInfo.NameCode == ProductInfoName.TrueFalseStatus)
				{
					// A true/false status row gets 4 + 1 = 5, the same value as ScanDatabar.
					return PriorityForCell(CellType.AuthenticationStatus) + 1;
				}
				return base.Priority;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = LayoutInflater.From(parent.Context).Inflate(LayoutResourceId, parent, false);
			}
			Reward.AssignAndUpdateBadge(convertView);
			TextView titleView = ViewHolder.Get<TextView>(convertView, Resource.Id.titleView);
			TextView contentView = ViewHolder.Get<TextView>(convertView, Resource.Id.contentView);
			titleView.Text = mProductInfo.Name;
			if (mProductInfo.TypeCode != ProductInfoType.Link)
			{
				// A recycled view that showed a link would linkify this text too.
				contentView.AutoLinkMask = 0;
				contentView.MovementMethod = null;
			}
			contentView.Text = mProductInfo.Content;
			if (IsTimeText){
				// Makes the content centred, 40 units, bold and a fixed RGB colour.
				contentView = setUpCell(contentView);
			}

			// The handler of the cell that used this view before is removed before the type check,
			// so a recycled view that used to show a link no longer logs its link taps.
			var linkCell = Bind(contentView) as TextCell;
			if (linkCell != null)
				contentView.Touch -= linkCell.LinkClick;
			if (mProductInfo.TypeCode == ProductInfoType.Link)
			{
                contentView.AutoLinkMask = MatchOptions.WebUrls | MatchOptions.EmailAddresses;
				contentView.MovementMethod = LinkMovementMethod.Instance;
				contentView.Touch += LinkClick;
            }

			UpdateDividerVisibility(convertView);

			// Email rows are not logged when drawn.
			if (mProductInfo.TypeCode != ProductInfoType.Email)
			{
				LogActionIfNeeded(parent.Context, mProductInfo);
			}

			return convertView;
		}

		private int LayoutResourceId
		{
			get
			{
				return Type == CellType.TextProductDetails ? Resource.Layout.product_info_text_old : Resource.Layout.product_info_text;
			}
		}

		private void LinkClick(object sender, View.TouchEventArgs e)
		{
			// Only the finger lift logs, and only when the reward has an OpenLink event, so a
			// single tap logs once.
			if (e.Event.Action == MotionEventActions.Up)
			{
				if (Reward.HasEventWithAction(UserActionType.OpenLink))
				{
					var tView = sender as View;
					if (tView != null)
					{
						LogActionIfNeeded(tView.Context, UserActionType.OpenLink, mProductInfo);
					}
				}
			}
			// Leaving the touch unhandled lets LinkMovementMethod still open the link.
			e.Handled = false;
		}

		private TextView setUpCell(TextView cell){
			cell.Gravity = GravityFlags.Center;
			cell.TextSize = 40;
			cell.SetTextColor(new Android.Graphics.Color(248, 175, 0));
			cell.Typeface = Typeface.DefaultFromStyle(TypefaceStyle.Bold);
			return cell;
		}
	}
}
