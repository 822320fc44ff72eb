/*
 * Holds a server reply that Newtonsoft.Json fills from snake_case JSON keys, and turns its raw
 * status and reason text into enum values for callers. Two lookup tables map enum members to the
 * exact lower-case strings the server uses. IsSuccess, AitStatus and AitError each search those
 * tables by value after trimming and lower-casing Status or Reason. The derived properties are
 * marked JsonIgnore, so only the raw fields take part in serialization. A static factory builds an
 * offline reply whose reason text comes from the same error table.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalviDor.Core
{
    /// <summary>
    /// All data members are plain settable properties, so an instance comes either from
    /// deserialization or from an object initializer, as NetworkUnavailableResponse shows.
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        /// Maps each error to the exact reason string the server sends; a new dictionary is built
        /// on every access.
        /// </summary>
        private static Dictionary<AitResponseError, string> ErrorReasons
        {
            // Lookups scan the values linearly, because matching goes from server text to enum
            // member. Every entry must be lower-case, since the incoming reason is lower-cased
            // before comparison and an upper-case entry could never match. UnknownError has no
            // entry here, which lets it serve as AitError's fallback.
            get
            {
                // Some server strings differ from the member names, for example AlreadyReported
                // maps to "already_informed" and UnknownBarcode to "unknown_databar". The
                // collection initializer calls Add, so a duplicated key would throw
                // ArgumentException each time this property is read.
                return new Dictionary<AitResponseError, string>
                {
                    {AitResponseError.NetworkUnavailable, "network_unavailable"},
                    {AitResponseError.DeviceIsNotRegistered, "device_is_not_registered"},
                    {AitResponseError.MissingPhone, "missing_phone"},
                    {AitResponseError.MissingPassword, "missing_password"},
                    {AitResponseError.IncorrectPhoneOrPassword, "incorrect_phone_or_password"},
                    {AitResponseError.WrongPhone, "wrong_phone"},
                    {AitResponseError.WrongName, "wrong_name"},
                    {AitResponseError.WrongPassword, "wrong_password"},
                    {AitResponseError.AlreadyRegistered, "already_registered"},
                    {AitResponseError.PrivacySettingsWrongIsEnabled, "wrong_is_enabled"},
                    {AitResponseError.PrivacySettingsMissingBrandId, "missing_brand_id"},
                    {AitResponseError.PrivacySettingsWrondIsOffer, "wrong_is_offer"},
                    {AitResponseError.PrivacySettingsWrongIsInfo, "wrong_is_info"},
                    {AitResponseError.MissingOldPassword, "missing_old_password"},
                    {AitResponseError.WrongNewPassword, "wrong_new_password"},
                    {AitResponseError.WrongOldPassword, "wrong_old_password"},
                    {AitResponseError.SmsSendLimitReached, "sms_send_limit_reached"},
                    {AitResponseError.InvalidPhone, "invalid_phone"},
                    {AitResponseError.PinUpdateLimitReached, "pin_update_limit_reached"},
                    {AitResponseError.MaxPinAttemptReached, "max_pin_attempt_reached"},
                    {AitResponseError.CantValidatePin, "cant_validate_pin"},
                    {AitResponseError.WrongPin, "wrong_pin"},
                    {AitResponseError.InvalidPin, "invalid_pin"},
                    {AitResponseError.CantUpdatePinAttempt, "cant_update_pin_attempt"},
                    {AitResponseError.MissingNewPassword, "missing_new_password"},
                    {AitResponseError.IncorrectPinOrPhone, "incorrect_pin_or_phone"},
                    {AitResponseError.RevoteForbidden, "revote_forbidden"},
                    {AitResponseError.AlreadyReported, "already_informed"},
                    {AitResponseError.WrongTimestamp, "wrong_timestamp"},
                    {AitResponseError.WrongAction, "wrong_action"},
                    {AitResponseError.WrongPurchaseObject, "wrong_purchase_object"},
                    {AitResponseError.MissingAccessToken, "missing_access_token"},
                    {AitResponseError.IncorrectAccessToken, "incorrect_access_token"},
                    {AitResponseError.UnknownBarcode, "unknown_databar"},
                    {AitResponseError.CannotMergePhone, "cannot_merge_two_phone_accounts"},
                    {AitResponseError.CannotMergeFacebook, "cannot_merge_two_facebook_accounts"},
                    {AitResponseError.MissedRoleMobileLogistic, "missed_role_mobile_logistic"},
                    {AitResponseError.InvalidSerialNumber, "invalid_sn"},
                    {AitResponseError.CannotSendSMS, "cannot_send_sms"},
                    {AitResponseError.CannotSendEmail, "cannot_send_email"},
                    {AitResponseError.CannotFindActivationCode, "activation_code_not_found"},
                    {AitResponseError.WrongRate, "wrong_rate"},
                    {AitResponseError.ExpireSession, "expire_session"},
                    {AitResponseError.SessionRevoked, "session_revoked"},
                    {AitResponseError.AuthenticationError, "authentication_error"}
                };
            }
        }

        /// <summary>
        /// Every listed status counts as a success in IsSuccess, including failures like
        /// authentication_failed.
        /// </summary>
        private static Dictionary<AitResponseStatus, string> ResponseStatuses
        {
            // Each read builds a fresh dictionary, so IsSuccess and AitStatus each rebuild the
            // table on every call. Entries must be lower-case for the same reason as the error
            // table.
            get
            {
                // Combined statuses such as "databar+product_insight" are compared as whole
                // strings. For example, "product_insight+databar" matches nothing, so IsSuccess is
                // false and AitStatus falls back to Ok.
                return new Dictionary<AitResponseStatus, string>
                {
                    {AitResponseStatus.Ok, "ok"},
                    {AitResponseStatus.UserInfo, "user_info"},
                    {AitResponseStatus.AuthenticationFailed, "authentication_failed"},
                    {AitResponseStatus.ScanDatabar, "scan_databar"},
                    {AitResponseStatus.NotRecalledGtin, "it_is_not_recalled_gtin"},
                    {AitResponseStatus.Online, "online"},
                    {AitResponseStatus.Databar, "databar"},
                    {AitResponseStatus.Gtin, "gtin"},
                    {AitResponseStatus.ProductInsight, "product_insight"},
                    {AitResponseStatus.Recalled, "recalled"},
                    {AitResponseStatus.DatabarAndProductInsight, "databar+product_insight"},
                    {AitResponseStatus.ScanDatabarAndProductInsight, "scan_databar+product_insight"},
                    {AitResponseStatus.Sold, "sold"},
                    {AitResponseStatus.SoldAndProductInsight, "sold+product_insight"},
                    {AitResponseStatus.UnknownAuthenticity, "unknown_authenticity"},
                    {AitResponseStatus.BapUserError, "bap_requires_user"},
                    {AitResponseStatus.BapCodeError, "bap_incorrect_code"},
                    {AitResponseStatus.BapOk, "bap_activation_process"},
                    {AitResponseStatus.BapStart, "baa_feature_started"},
                    {AitResponseStatus.BAARunning, "baa_feature_already_started"},
                    {AitResponseStatus.BAACompleted, "baa_feature_finished"},
                    {AitResponseStatus.ValidSourceResellerNo, "valid_source_reseller_no"},
                    {AitResponseStatus.ValidSourceGtiYes, "valid_source_gti_yes"},
                    {AitResponseStatus.ScanLimitExceeded, "scan_limit_exceeded"},
                    {AitResponseStatus.SMSLimitExceeded, "sms_limit_exceeded"},
                    {AitResponseStatus.Inactive, "inactive"},
                    {AitResponseStatus.LocalMarketingCampaign, "local_marketing_campaign"},
                    {AitResponseStatus.KnockOff, "knock_off"},
                    {AitResponseStatus.ProductAlreadyAuthenticated, "product_already_authenticated"},
                    {AitResponseStatus.ProductAuthenticatedInvalidFormat, "product_authenticated_invalid_format"},
                    {AitResponseStatus.ProductAuthenticatedPreRelease, "product_authenticated_pre_release"},
                    {AitResponseStatus.ProductAuthenticatedPreReleaseExpired, "product_authenticated_pre_release_expired"},
                    {AitResponseStatus.ProductEcpirationDate, "product_expiration_date"},
                    {AitResponseStatus.ProductNotAuthenticated, "product_not_authenticated"},
                    {AitResponseStatus.ProductSerialNumberOutOfRange, "product_serial_number_out_of_range"},
                    {AitResponseStatus.ProductSerialNumberUnknown, "product_serial_number_unknown"},
                };
            }
        }

        #region Properties
        /// <summary>
        /// Drives both IsSuccess and AitStatus. For example, " OK " trims and lower-cases to "ok",
        /// which gives IsSuccess true and AitStatus Ok. A missing "status" key leaves this null, so
        /// IsSuccess is false while reading AitStatus throws.
        /// </summary>
        [ JsonProperty ("status")]
        public string Status { get; set; }

        /// <summary>
        /// Human-readable text only. Nothing in this class matches on it, so its wording can change
        /// without affecting the error mapping.
        /// </summary>
        [ JsonProperty ("error_msg")]
        public string Message { get; set; }

        /// <summary>
        /// Only this value feeds AitError. For example, "Wrong_PIN " becomes "wrong_pin" and
        /// resolves to WrongPin. Null or whitespace short-circuits the predicate for every entry,
        /// so the result is UnknownError.
        /// </summary>
        [ JsonProperty ("error_reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Kept as the raw text from the reply; this class does no date parsing or validation on
        /// it.
        /// </summary>
        [JsonProperty ("next_date")]
        public string NextDate { get; set; }

        /// <summary>
        /// Stored as text rather than a number; any numeric use must parse it at the call site.
        /// </summary>
        [JsonProperty ("attempt_count")]
        public string AttemptCount { get; set; }

        /// <summary>
        /// A non-nullable float, so a reply without "avg_rate" leaves the value at 0 rather than
        /// marking it absent.
        /// </summary>
        [JsonProperty ("avg_rate")]
        public float CommonRating { get; set; }

        /// <summary>
        /// Success means the trimmed, lower-cased status appears in the known list; unknown or
        /// empty statuses are failures.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccess { get { return !String.IsNullOrWhiteSpace(Status) && ResponseStatuses.Values.Contains(Status.Trim().ToLower()); } }

        /// <summary>
        /// Throws when Status is null; an unrecognised status falls back to Ok.
        /// </summary>
        [JsonIgnore]
        public AitResponseStatus  AitStatus { get { var status = ResponseStatuses.FirstOrDefault (s => String.Equals (s.Value, Status.Trim().ToLower ())); return status.Value != null ? status.Key : AitResponseStatus.Ok;} }

        /// <summary>
        /// Matching is on the trimmed, lower-cased reason; an empty or unrecognised reason gives
        /// UnknownError.
        /// </summary>
        [JsonIgnore]
        public AitResponseError AitError { get { var error = ErrorReasons.FirstOrDefault (r => !String.IsNullOrWhiteSpace (Reason) &&  r.Value == Reason.Trim().ToLower ()); return error.Value == null ? AitResponseError.UnknownError : error.Key;}}

        /// <summary>
        /// Synthetic reply used when no request could be made; its status is outside the known
        /// list, so IsSuccess is false.
        /// </summary>
        [JsonIgnore]
        public static BaseResponse NetworkUnavailableResponse { get { return new BaseResponse
                {
                    Status = "unavailable",
                    Message = "Service is not available or you are offline",
                    Reason = ErrorReasons [AitResponseError.NetworkUnavailable]
                };} }

        #endregion
    }
}
