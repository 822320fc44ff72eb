using System;

using Android.OS;
using Android.Support.Design.Widget;
using Android.Telephony;
using Android.Text;
using Android.Views;
using Android.Widget;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Step 2 page: collects either an e-mail or a phone number, depending on the view model's
    /// ActivationType.
    /// </summary>
    public class RedeemTargetFragment : BaseFragment
    {
        TextInputLayout mRedeemTarget;
        RedeemRewardViewModel mRedeemModel;

        #region INSTANSE

        /// <summary>
        /// The model is set on a field, not passed as arguments; a fragment recreated by the
        /// system takes the activity's model instead.
        /// </summary>
        public static RedeemTargetFragment Instanse(RedeemRewardViewModel model)
        {
            var fragment = new RedeemTargetFragment();
            fragment.mRedeemModel = model;
            return fragment;
        }

        #endregion

        #region EVENTS

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.redeem_target_page, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (mRedeemModel == null)
                mRedeemModel = ((RedeemRewardActivity)Activity).RedeemModel;
            InitView();
        }

        #endregion

        #region INIT

        private void InitView()
        {
            mRedeemTarget = FindViewById<TextInputLayout>(Resource.Id.redeem_target);
            FindViewById(Resource.Id.redeem_done).Click += Done;

            // Any type other than NeedEmail gets phone formatting, including UsingExistingPhone.
            if (mRedeemModel.ActivationType == RedeemActivationType.NeedEmail)
            {
                FormatAsEmail();
            }
            else
            {
                FormatAsPhoneNumber();
            }
        }

        #endregion

        #region DONE

        /// <summary>
        /// The entered text is written into the model before validation, because IsValid checks the
        /// model and not the field.
        /// </summary>
        private void Done(object sender, EventArgs e)
        {
            if (mRedeemModel.ActivationType == RedeemActivationType.NeedEmail)
            {
                mRedeemModel.Redeem.Email = mRedeemTarget.EditText.Text;
            }
            else
            {
                mRedeemModel.Redeem.PhoneNumber= mRedeemTarget.EditText.Text;
            }

            int errorMessageId;
            // errorMessageId is a string resource id and is meaningful only when IsValid returns
            // false.
            if (mRedeemModel.IsValid(out errorMessageId))
            {
                ((INavigable)Activity).NextStep();
            }
            else
            {
                AitActivity.Alert(Resource.String.redeem_reward_title, errorMessageId);
            }
        }

        #endregion

        #region FORMAT

        private void FormatAsPhoneNumber()
        {
            mRedeemTarget.Hint = Resources.GetString(Resource.String.login_number_hint_text);
            mRedeemTarget.EditText.InputType =
                InputTypes.ClassPhone;

            // The watcher reformats digits as they are typed, so the stored text can contain
            // spaces or dashes.
            mRedeemTarget.EditText.AddTextChangedListener(new PhoneNumberFormattingTextWatcher());

            string storedPhoneNumber = Settings.PhoneNumber;
            // Prefills the saved number only when one exists; otherwise the field stays empty with
            // just the hint.
            if (!string.IsNullOrEmpty(storedPhoneNumber))
            {
                mRedeemTarget.EditText.Text = storedPhoneNumber;
            }
        }

        private void FormatAsEmail()
        {
            mRedeemTarget.Hint = Resources.GetString(Resource.String.profile_email_hint);
            mRedeemTarget.EditText.InputType =
                InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
        }
        #endregion
    }
}
