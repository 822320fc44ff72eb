/*
 * Builds the action-buttons row of a product info list, with a support button, a warranty button
 * and a take-photo button, each wired or hidden according to the values passed to the constructor.
 * GetView inflates and wires the row only when it is given no recycled view; a recycled view is
 * returned unchanged. A support click opens the live chat screen. A warranty click starts a
 * warranty flow for a result on the owning activity, or shows an alert to a user who is not logged
 * in. The photo button gets its badge and click handler only after an asynchronous points lookup
 * returns a positive value.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class ActionButtonsCell : ProductInfoCell
    {
        public int? ChatChannelId { get; set; }
        public int MaxWarranty { get; set; }
        public int MaxExtendedWarranty { get; set; }
        public WarrantyProcess WarrantyProcessType { get; set; }
        public bool NeedPhotos { get; set; }

        /// <summary>
        /// Owning activity, used for the login check, the alert and StartActivityForResult, so the
        /// warranty result returns to it.
        /// </summary>
        private BaseActivity baseActivity { get; set; }

        public ActionButtonsCell(BaseActivity ba, int? chatChannelId, WarrantyProcess warrantyProcess, int maxWarranty, int maxExtendedWarranty, RewardEventModel rewardEvent, bool needPhotos) : base(rewardEvent)
        {
            baseActivity = ba;
            this.ChatChannelId = chatChannelId;
            this.MaxWarranty = maxWarranty;
            this.MaxExtendedWarranty = maxExtendedWarranty;
            this.WarrantyProcessType = warrantyProcess;
            this.NeedPhotos = needPhotos;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Wiring happens only on first inflation, so each click handler is attached once per
            // inflated view and a recycled view keeps what it already has.
            if (convertView == null)
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.product_info_cell_action, parent, false);
                var supportButton = ViewHolder.Get<View>(convertView, Resource.Id.supportBtn);
                var warrantyButton = ViewHolder.Get<Button>(convertView, Resource.Id.warranyButton);

                View takePhotoButton = ViewHolder.Get<View>(convertView, Resource.Id.TakePhoto);

                // OpenSupport reads ChatChannelId.Value, so it is attached only when a channel
                // exists; otherwise the button's badge container is hidden.
                if (ChatChannelId != null)
                {
                    supportButton.Click += OpenSupport;
                }
                else
                {
                    supportButton.GetBadgeContainer().Visibility = ViewStates.Gone;
                }

                if (WarrantyProcessType != WarrantyProcess.None)
                {
                    // BySerialNumber gets the code label; ActivationCode and any other process
                    // that is not None get the warranty label.
                    var stringId = WarrantyProcessType == WarrantyProcess.BySerialNumber ? Resource.String.activate_code_btn_title : Resource.String.activate_warranty_btn_title;

                    warrantyButton.SetText(stringId);
                    warrantyButton.Click += ActivateWarranty;

                    Reward.AssignAndUpdateBadge(convertView, Resource.Id.warrantyBadge);
                }
                else
                {
                    warrantyButton.GetBadgeContainer().Visibility = ViewStates.Gone;
                }

                if (NeedPhotos)
                {
                    // Without a location fix yet the lookup goes with no coordinates (0, 0).
                    Android.Locations.Location lastLocation = AitLocationManager.Instance.LastLocation;
                    var latitude = lastLocation != null ? AitLocationManager.ScaleCoordinate(lastLocation.Latitude) : 0;
                    var longitude = lastLocation != null ? AitLocationManager.ScaleCoordinate(lastLocation.Longitude) : 0;

                    SystemRewardEvent.PointsForEventAsync(UserActionType.PurchasePhoto, latitude, longitude)
                        .ContinueWith(t =>
                     {
                         // Exception is tested first because reading Result on a faulted task
                         // throws; a result of 0 or less leaves the button with no badge and no
                         // click handler.
                         if (t.Exception == null && t.Result > 0)
                         {
                             // The continuation may run off the UI thread, so the badge and
                             // handler changes are posted through the button itself.
                             takePhotoButton.Post(() =>
                             {
                                 takePhotoButton.GetBadgeContainer().Visibility = ViewStates.Visible;
                                 takePhotoButton.GetBadgeContainer().ShowBadge(t.Result);
                                 takePhotoButton.Click += EnterProductInformation;
                             });
                         }
                     });
                }

            }

            return convertView;
        }

        public override CellType Type
        {
            get
            {
                return CellType.ActionButtons;
            }
        }

        private void OpenSupport(object sender, EventArgs e)
        {
            // sender is the clicked support button, and its context starts the chat screen.
            var context = (sender as View).Context;

            var intent = new Android.Content.Intent(context, typeof(MainActivity));
            intent.PutExtra("open_certain_screen", (int)PageType.LiveChat);
            intent.PutExtra("ChannelId", ChatChannelId.Value);

            context.StartActivity(intent);
        }

        private void ActivateWarranty(object sender, EventArgs e)
        {
            if (baseActivity.AitApplication.IsLogged == true)
            {
                // ActivationCode opens the by-code screen; BySerialNumber and every other process
                // type open the purchase screen, which gets the process type and both warranty
                // limits as extras.
                var nextActivity = WarrantyProcessType == WarrantyProcess.ActivationCode
                    ? typeof(WarrantyActivationByCodeActivity)
                    : typeof(PurchaseActivity);

                var intent = new Android.Content.Intent(baseActivity.BaseContext, nextActivity);
                intent.PutExtra("purchase_type", (int)WarrantyProcessType);
                intent.PutExtra("man_warranty", MaxWarranty);
                intent.PutExtra("ext_warranty", MaxExtendedWarranty);

                // The request code lets the owning activity recognise this result when it comes
                // back.
                baseActivity.StartActivityForResult(intent, ProductInfoActivity.WarrantyRequest);
            }
            else
            {
                baseActivity.Alert(Resource.String.warranty_dialog_text, Resource.String.register_login_title);
            }
        }

        private void EnterProductInformation(object sender, EventArgs e)
        {
            // Reached only after a positive photo-points lookup, since that is the only place this
            // handler is attached.
            var context = ((View)sender).Context;

            Android.Content.Intent infoIntent = new Android.Content.Intent(context, typeof(CustomProductInfoPreviewActivity));
            infoIntent.PutExtra("filter_images", true);

            context.StartActivity(infoIntent);
        }

    }
}
