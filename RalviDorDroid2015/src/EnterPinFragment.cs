/*
 * A fragment that collects a PIN, checks it together with the stored phone number, and submits it
 * for verification. Clicking the approve button builds a PinVerificationModel. A failed local
 * check shows an alert. Otherwise a progress dialog opens and Verify is given two callbacks, each
 * of which hides the dialog on the UI thread. On success the entered PIN is handed to the hosting
 * activity; on error the response's message is shown.
 */
using System;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class EnterPinFragment : BaseFragment
    {
        private TextInputLayout mPin;

        public static EnterPinFragment Instance()
        {
            return new EnterPinFragment();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.EnterPin, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Views are looked up and the click handler attached here, so mPin stays null until
            // the host activity has been created.
            InitView();
        }

        private void InitView()
        {
            mPin = FindViewById<TextInputLayout>(Resource.Id.Pin);
            FindViewById(Resource.Id.ApprovePin).Click += ApprovePin;
        }

        private void ApprovePin(object sender, EventArgs e)
        {
            var model = new PinVerificationModel()
            {
                PhoneNumber = Settings.PhoneNumber,
                Pin = mPin.EditText.Text
            };

            ValidationError error;
            if (model.IsValid(out error))
            {
                AitActivity.ShowProgressDialog();
                model.Verify(ApprovePinSuccess, ApprovePinError);
            }
            else
            {
                AitActivity.Alert(Resource.String.title_error, ErrorHelper.GetLocalizableErrorMessage(error));
            }
        }

        /// <summary>
        /// The PIN is read from the field again when the callback runs, not taken from the model.
        /// </summary>
        private void ApprovePinSuccess(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                AitActivity.HideProgressDialog();
                ((IResetPasswordEvents) Activity).OnPinApproved(mPin.EditText.Text);
            });
        }

        private void ApprovePinError(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                AitActivity.HideProgressDialog();
                AitActivity.Alert(Resource.String.title_error, response.GetLocalizableErrorMessage(Activity));
            });
        }
    }
}
