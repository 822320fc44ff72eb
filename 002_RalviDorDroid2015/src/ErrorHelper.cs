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
				case ValidationError.IncorrectEmailFormat:
				case ValidationError.IncorrectPhoneNumber:
					return Resource.String.error_code_1;
				case ValidationError.PasswordIsRequired:
					return Resource.String.error_code_2;
				case ValidationError.ConfirmPasswordMismatch:
					return Resource.String.error_code_3;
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
					return Resource.String.api;
			}
		}
    }
}
