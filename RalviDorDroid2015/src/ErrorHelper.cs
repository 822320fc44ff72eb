/*
 * Maps validation results and server error codes to Android string resource ids, and strips phone
 * input to its raw form. Several distinct errors share one message, and anything unmapped falls
 * back to the generic api string. The Context overload turns the id into text.
 */
using Android.Content;
using Android.Text;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	public static class ErrorHelper
	{
		public static int GetLocalizableErrorMessage(this ValidationError error)
		{
			switch (error)
			{
				// Email-format and phone-number errors both reuse error_code_1, the same text the
				// server's phone errors get below.
				case ValidationError.IncorrectEmailFormat:
				case ValidationError.IncorrectPhoneNumber:
					return Resource.String.error_code_1;
				case ValidationError.PasswordIsRequired:
					return Resource.String.error_code_2;
				case ValidationError.ConfirmPasswordMismatch:
					return Resource.String.error_code_3;
				// A missing new password shows error_wrong_password, the resource the server's
				// new-password errors also use.
				case ValidationError.NewPasswordIsRequired:
					return Resource.String.error_wrong_password;
				case ValidationError.OldAndNewPasswordAreEquals:
					return Resource.String.error_same_password;
				case ValidationError.DatabarIsRequired:
					return Resource.String.error_code_4;
				case ValidationError.FirstNameIsRequired:
					return Resource.String.error_code_5;
				case ValidationError.LastNameIsRequired:
					return Resource.String.error_code_7;
				case ValidationError.PinIsRequired:
					return Resource.String.error_code_6;
				case ValidationError.InvalidPin:
					return Resource.String.error_code_8;
				case ValidationError.EmptyRequiredFields:
					return Resource.String.error_empty_required_fileds;
				case ValidationError.EmptyTag:
					return Resource.String.error_empty_tag;
				case ValidationError.EmptySubject:
					return Resource.String.error_empty_subject;
				case ValidationError.MessageIsRequired:
					return Resource.String.error_empty_feedback;
                case ValidationError.InvalidSecurityCode:
                    return Resource.String.error_code_18;
                default:
					// Any validation error not listed here shows the generic api message.
					return Resource.String.api;
			}
		}

		/// <summary>
		/// The message for the response's error reason; no response means no connection.
		/// </summary>
		public static int GetLocalizableErrorMessage(this BaseResponse response)
		{
			// The null-conditional and coalescing pair means a missing response never throws here.
			switch (response?.AitError ?? AitResponseError.NetworkUnavailable)
			{
				case AitResponseError.NetworkUnavailable:
					return Resource.String.error_connection_problem;
				case AitResponseError.DeviceIsNotRegistered:
					return Resource.String.error_device_not_registered;
				case AitResponseError.MissingPhone:
				case AitResponseError.WrongPhone:
				case AitResponseError.InvalidPhone:
					return Resource.String.error_code_1;
				case AitResponseError.MissingPassword:
					return Resource.String.error_code_2;
				case AitResponseError.IncorrectPhoneOrPassword:
					return Resource.String.error_incorrect_phone_or_password;
				case AitResponseError.WrongName:
					return Resource.String.error_code_5;
				case AitResponseError.WrongPassword:
				case AitResponseError.WrongNewPassword:
				case AitResponseError.MissingNewPassword:
					return Resource.String.error_wrong_password;
				case AitResponseError.MissingOldPassword:
				case AitResponseError.WrongOldPassword:
					return Resource.String.error_wrong_old_password;
				case AitResponseError.AlreadyRegistered:
					return Resource.String.error_already_registered;
				// Send limits, update limits and send failures all show one cannot-send-pin
				// message. LoginActivity checks SmsSendLimitReached on the raw code before it
				// reaches this mapping.
				case AitResponseError.SmsSendLimitReached:
				case AitResponseError.PinUpdateLimitReached:
				case AitResponseError.CannotSendSMS:
					return Resource.String.error_cannot_send_pin;
				case AitResponseError.MaxPinAttemptReached:
					return Resource.String.error_max_pin_attempts;
				case AitResponseError.WrongPin:
				case AitResponseError.InvalidPin:
				case AitResponseError.CantValidatePin:
				case AitResponseError.CantUpdatePinAttempt:
				case AitResponseError.IncorrectPinOrPhone:
					return Resource.String.error_code_8;
				case AitResponseError.MissingAccessToken:
				case AitResponseError.IncorrectAccessToken:
					return Resource.String.error_facebook_token;
				case AitResponseError.CannotMergePhone:
				case AitResponseError.CannotMergeFacebook:
					return Resource.String.error_cannot_merge;
				case AitResponseError.UnknownBarcode:
				case AitResponseError.InvalidSerialNumber:
				case AitResponseError.CannotFindActivationCode:
					// Unknown barcode, invalid serial number and missing activation code are all
					// shown as one unknown-code message.
					return Resource.String.error_unknown_code;
				case AitResponseError.RevoteForbidden:
				case AitResponseError.AlreadyReported:
					return Resource.String.error_already_sent;
				case AitResponseError.MissedRoleMobileLogistic:
					return Resource.String.error_not_logistic_user;
				case AitResponseError.ExpireSession:
				case AitResponseError.SessionRevoked:
					return Resource.String.error_session_expired;
				case AitResponseError.AuthenticationError:
					return Resource.String.error_authentication;
				// Unlisted server errors show the same generic api message as unlisted validation
				// errors.
				default:
					return Resource.String.api;
			}
		}

		public static string GetLocalizableErrorMessage(this BaseResponse response, Context context)
		{
			// This overload dereferences context, so context must not be null. A null response
			// still resolves through the id overload, because extension calls on null are allowed.
			return context.GetString(response.GetLocalizableErrorMessage());
		}

		/// <summary>
		/// The typed number without the separators the phone number formatter adds.
		/// </summary>
		public static string RawPhone(this Android.Widget.EditText editText)
		{
			// Keeps only digits and plus signs: "+7 912 345-67-89" becomes "+79123456789". Letters
			// typed into the field are dropped as well.
			return System.Text.RegularExpressions.Regex.Replace(editText.Text, "[^0-9+]", string.Empty);
		}
    }
}
