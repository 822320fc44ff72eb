/*
 * Holds the state of a reward redemption on Android: the activation model, the reward name, a
 * phone already on record, a step counter and the chosen activation type. Create builds the model
 * with the reward id at step 1, and SetRedeemMethod then picks the activation type from a choice
 * index and clears entered contact data through Reset. IsValid checks only the field that the
 * chosen type needs, and SuccessMessage fills a string resource with the reward name.
 */
using System;

using Android.Content;
using Android.Text;
using Android.Text.Style;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class RedeemRewardViewModel
    {
        #region PROPERTIES

        public RedeemRewardActivationModel Redeem { get; set; }
        public string RedeemName { get; set; }
        public string ExistingPhone { get; set; }
        public int CurrentStep { get; set; }
        public RedeemActivationType ActivationType { get; set; }

        #endregion

        #region FACTORY

        /// <summary>
        /// ActivationType is not set here, so it keeps its default value until SetRedeemMethod
        /// runs.
        /// </summary>
        public static RedeemRewardViewModel Create(string phoneNumber, int redeemTypeId, string redeemTypeName)
        {
            var viewModel = new RedeemRewardViewModel();

            viewModel.Redeem = new RedeemRewardActivationModel();
            viewModel.Redeem.RedeemRewardId = redeemTypeId;
            viewModel.RedeemName = redeemTypeName;

            viewModel.ExistingPhone = phoneNumber;
            viewModel.CurrentStep = 1;

            return viewModel;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// On failure, errorMessageId is an Android string resource id; it is 0 when valid. Types
        /// other than NeedEmail and NeedPhone, such as UsingExistingPhone, pass without any check.
        /// </summary>
        public bool IsValid(out int errorMessageId)
        {
            errorMessageId = 0;

            if (ActivationType == RedeemActivationType.NeedEmail &&
                !Redeem.Email.IsValidEmail())
            {
                errorMessageId = Resource.String.message_bad_email_format;
                return false;
            }

            if (ActivationType == RedeemActivationType.NeedPhone &&
                !Redeem.PhoneNumber.IsValidPhoneNumber())
            {
                errorMessageId = Resource.String.message_bad_phone_format;
                return false;
            }

            return true;
        }

        public bool HasPhoneNumber
        {
            get { return !string.IsNullOrEmpty(ExistingPhone); }
        }

        public string SuccessMessage(Context context)
        {
            // Every type except NeedEmail, including UsingExistingPhone, gets the phone template.
            int messageTemplateId = (ActivationType == RedeemActivationType.NeedEmail)
                ? Resource.String.redeem_reward_success_email
                : Resource.String.redeem_reward_success_phone;

            return string.Format(context.GetString(messageTemplateId), RedeemName);
        }

        #endregion

        #region METHODS - ChatToUser

        /// <summary>
        /// Index 0 uses the stored phone if there is one and otherwise asks for a phone, and 1 asks
        /// for an email. Any other index keeps the current type but still clears the inputs.
        /// </summary>
        public void SetRedeemMethod(int methodIndex)
        {
            if (methodIndex == 0)
            {
                if (HasPhoneNumber)
                {
                    ActivationType = RedeemActivationType.UsingExistingPhone;
                }
                else
                {
                    ActivationType = RedeemActivationType.NeedPhone;
                }
            }

            if (methodIndex == 1)
            {
                ActivationType = RedeemActivationType.NeedEmail;
            }

            Reset();
        }

        public Java.Lang.ICharSequence FormatSMSOption(Context context, Java.Lang.ICharSequence sourceText)
        {
            if (HasPhoneNumber)
            {
                string existingPhonePart = string.Format(" ({0})", ExistingPhone);
                string formatedText = sourceText + existingPhonePart;
                var spannable = new SpannableString(formatedText);
                // The span covers only the appended part; for example, source "SMS" plus " (555)"
                // colours characters 3 to 9, exclusive at both ends.
                spannable.SetSpan(
                    new ForegroundColorSpan(context.Resources.GetColor(Resource.Color.text_option_subtitle)),
                    sourceText.Length(),
                    formatedText.Length,
                    SpanTypes.ExclusiveExclusive);

                return spannable;
            }

            return sourceText;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Clears both fields so that a value entered under one method is not kept after switching
        /// to another.
        /// </summary>
        public void Reset()
        {
            Redeem.PhoneNumber = null;
            Redeem.Email = null;
        }

        #endregion
    }
}
