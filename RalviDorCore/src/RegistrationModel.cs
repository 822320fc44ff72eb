/*
 * Collects sign-up input, validates it and posts it to the user registration endpoint, expecting a
 * login-style reply. The first step checks the names unless NameIsOptional is set. Full validation
 * repeats that step and then checks phone, password length and confirmation in that order. Only
 * phone, the combined name and the password are serialized.
 */
using Newtonsoft.Json;

using RestSharp;


using System;
using System.Threading.Tasks;

namespace RalviDor.Core
{
    public class RegistrationModel
    {
        #region Properties

        [ JsonIgnore]
        public bool NameIsOptional { get; set; }

        [ JsonProperty ("phone")]
        public string PhoneNumber { get; set; }

        [ JsonProperty ("name")]
        public string FullName { get{ return String.Format("{0} {1}",FirstName,LastName ); }}

        [ JsonProperty ("password")]
        public string Password { get; set; }

        [ JsonIgnore]
        public string FirstName { get; set; }

        [ JsonIgnore]
        public string LastName { get; set; }

        [ JsonIgnore]
        public string ConfirmPassword { get; set; }

        #endregion


        #region Validation

        public bool IsFirstStepValid(out ValidationError error)
        {
            bool result = true;
            error = ValidationError.None;
            // With optional names the step passes even when both names are blank.
            if (NameIsOptional)
                return result;

            if (String.IsNullOrWhiteSpace (FirstName)) {
                result = false;
                error = ValidationError.FirstNameIsRequired;
            } else if (String.IsNullOrWhiteSpace (LastName)) {
                result = false;
                error = ValidationError.LastNameIsRequired;
            } 
            return result;
        }

        public bool IsValid(out ValidationError error)
        {
            bool result = true;
            error = ValidationError.None;
            if (!IsFirstStepValid (out error))
                result = false;
            else if (!PhoneNumber.IsValidPhoneNumber()) {
                result = false;
                error = ValidationError.IncorrectPhoneNumber;
            } else if (String.IsNullOrWhiteSpace (Password) || Password.Length<5) {
                result = false;
                error = ValidationError.PasswordIsRequired;
            } else if (Password != ConfirmPassword) {
                result = false;
                error = ValidationError.ConfirmPasswordMismatch;
            } 

            return result;
        }
        
        #endregion

        public async Task<LogInResponse> RegisterAsync()
        {
            var request = new AitRequest ("/user/register", Method.POST);

            request.AddBody (this);
            return await request.newExecuteAsync<LogInResponse> ();
        }

    }

}
