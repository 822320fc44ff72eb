/*
 * Declares the enumerations shared across the core library: network and authentication states,
 * user roles, validation and server response codes, product information kinds, sync and chat
 * states, user actions, and warranty and purchase states. Most members carry explicit integer
 * values, so their numbers stay fixed if members are reordered. Enums that leave members
 * unnumbered take values in declaration order, each one more than the previous. Every enum here
 * has a member with value zero, so that member is the default of its type.
 */
namespace RalviDor.Core
{
    /// <summary>
    /// NetworkStatus
    /// </summary>
    public enum NetworkStatus { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaWiFiNetwork }

    /// <summary>
    /// Authentication Result
    /// </summary>
    public enum AuthenticationResult { None = 0, Success, Failed }

    /// <summary>
    /// Guest is the zero value, so an uninitialized UserRole reads as Guest rather than as one of
    /// the signed-in roles.
    /// </summary>
    public enum UserRole
    {
        Guest = 0,
        Autorized = 1,
        Logistic = 2,
    }

    /// <summary>
    /// Only None is numbered; each later member takes the previous value plus one, from
    /// FirstNameIsRequired = 1 up to InvalidSecurityCode = 23. Inserting a member therefore shifts
    /// the values of every member after it.
    /// </summary>
    public enum ValidationError
    {
        None = 0,

        FirstNameIsRequired,
        LastNameIsRequired,
        IncorrectPhoneNumber,
        PasswordIsRequired,
        PinIsRequired,
        NewPasswordIsRequired,
        ConfirmPasswordMismatch,
        MessageIsRequired,
        DatabarIsRequired,
        SerialNumberIsRequired,
        LocationIsRequired,
        ShopLocationIsRequired,
        ProductTypeIsRequired,
        BrandNameIsRequired,
        /// <summary>
        /// A member separate from BrandNameIsRequired, with value 15 rather than 14.
        /// </summary>
        BrandNameIsRequired2,
        ProductNameIsRequired,
        IncorrectEmailFormat,
        OldAndNewPasswordAreEquals,
        InvalidPin,
        EmptyRequiredFields,
        EmptyTag,
        EmptySubject,
        InvalidSecurityCode,
    }

    /// <summary>
    /// Values run from 0 to 37 with 21 left unassigned. Casting 21 to this type gives a value that
    /// matches no member and prints as the bare number.
    /// </summary>
    public enum AitResponseStatus
    {
        Ok = 0,
        AuthenticationFailed = 1,
        ScanDatabar = 2,
        NotRecalledGtin = 3,
        Online = 4,
        Databar = 5,
        Gtin = 6,
        ProductInsight = 7,
        Recalled = 8,
        DatabarAndProductInsight = 9,
        ScanDatabarAndProductInsight = 10,
        Sold = 11,
        SoldAndProductInsight = 12,
        UnknownAuthenticity = 13,
        UserInfo = 14,
        BapUserError = 15,
        BapCodeError = 16,
        BapOk = 17,
        BapStart = 18,
        BAARunning = 19,
        BAACompleted = 20,
        /// <summary>
        /// Numbering resumes at 22 here, after BAACompleted = 20.
        /// </summary>
        ValidSourceResellerNo = 22,
        ValidSourceGtiYes = 23,
        ScanLimitExceeded = 24,
        SMSLimitExceeded = 25,
        Inactive = 26,
        LocalMarketingCampaign = 27,
        KnockOff = 28,
        Error = 29,
        ProductAlreadyAuthenticated = 30,
        ProductAuthenticatedInvalidFormat = 31,
        ProductAuthenticatedPreRelease = 32,
        ProductAuthenticatedPreReleaseExpired = 33,
        ProductEcpirationDate = 34,
        ProductNotAuthenticated = 35,
        ProductSerialNumberOutOfRange = 36,
        ProductSerialNumberUnknown = 37,
    }

    /// <summary>
    /// UnknownError is the zero value, so a default AitResponseError reads as UnknownError. Values
    /// are contiguous from 0 to 45.
    /// </summary>
    public enum AitResponseError
    {
        UnknownError = 0,
        NetworkUnavailable = 1,
        DeviceIsNotRegistered = 2,
        MissingPhone = 3,
        MissingPassword = 4,
        IncorrectPhoneOrPassword = 5,
        WrongPhone = 6,
        WrongName = 7,
        WrongPassword = 8,
        AlreadyRegistered = 9,
        PrivacySettingsWrongIsEnabled = 10,
        PrivacySettingsMissingBrandId = 11,
        PrivacySettingsWrondIsOffer = 12,
        PrivacySettingsWrongIsInfo = 13,
        MissingOldPassword = 14,
        WrongNewPassword = 15,
        WrongOldPassword = 16,
        SmsSendLimitReached = 17,
        InvalidPhone = 18,
        PinUpdateLimitReached = 19,
        MaxPinAttemptReached = 20,
        CantValidatePin = 21,
        WrongPin = 22,
        InvalidPin = 23,
        CantUpdatePinAttempt = 24,
        MissingNewPassword = 25,
        IncorrectPinOrPhone = 26,
        RevoteForbidden = 27,
        AlreadyReported = 28,
        WrongTimestamp = 29,
        WrongAction = 30,
        WrongPurchaseObject = 31,
        MissingAccessToken = 32,
        IncorrectAccessToken = 33,
        UnknownBarcode = 34,
        CannotMergePhone = 35,
        CannotMergeFacebook = 36,
        MissedRoleMobileLogistic = 37,
        InvalidSerialNumber = 38,
        CannotSendSMS = 39,
        CannotSendEmail = 40,
        CannotFindActivationCode = 41,
        WrongRate = 42,
        ExpireSession = 43,
        SessionRevoked = 44,
        AuthenticationError = 45,
    }

    /// <summary>
    /// Event Type
    /// </summary>
    public enum EventPeriodType
    {
        /// <summary>
        /// None is the default value; the named periods start at 1.
        /// </summary>
        None = 0,

        /// <summary>
        /// The once.
        /// </summary>
        Once = 1,
        /// <summary>
        /// The always.
        /// </summary>
        Always = 2,
        /// <summary>
        /// The daily.
        /// </summary>
        Daily = 3,
        /// <summary>
        /// The weekly.
        /// </summary>
        Weekly = 4,
        /// <summary>
        /// The monthly.
        /// </summary>
        Monthly = 5
    }

    /// <summary>
    /// System is the zero and default member; values run contiguously up to Other = 8.
    /// </summary>
    public enum ParticipantType
    {
        System = 0,
        Manufacturer = 1,
        Outsource = 2,
        Distributor = 3,
        Retailer = 4,
        ProductInsight = 5,
        Partner = 6,
        Expert = 7,
        Other = 8,
    }

    /// <summary>
    /// Unknown takes 0, so a default ProductInfoType is Unknown rather than one of the content
    /// kinds, which start at 1.
    /// </summary>
    public enum ProductInfoType
    {
        Unknown = 0,

        Text = 1,
        Link = 2,
        Date = 3,
        Image = 4,
        Video = 5,
        CarouselImage = 6,
        StandaloneImage = 7,
        NutritionInfo = 8,
        Expert = 9,
        Certificate = 10,
        ChainOfCustody = 11,
        Color = 12,
        LongText = 13,
        ShowBarcode = 14,
        Tag = 15,
        Email = 16,
        LinksAndImages = 17,
        TransparentPhoto = 18,
    }

    /// <summary>
    /// Common is the zero and default member; the specific classes start at 1.
    /// </summary>
    public enum ProductInfoClass
    {
        Common = 0,

        ProductInsight = 1,
        RecallInfo = 2,
        RecallStatus = 3,
        Expert = 4,
        RecallExpert = 5,
        ScanDatabar = 6,
        ChainOfCustody = 7,
        RawMaterialInfo = 8,
        ProductDetails = 9,
    }

    /// <summary>
    /// Common is the zero and default member; the specific names start at 1.
    /// </summary>
    public enum ProductInfoName
    {
        Common = 0,

        ProductName = 1,
        ProductImage = 2,
        ProductDescription = 3,
        Brand = 4,
        SKU = 5,
        RGB = 6,
        Location = 7,
        EeErlaucht = 8,
        SerialNumber = 9,
        TrueFalseStatus = 10,
    }

    /// <summary>
    /// Added is 0, so a default SyncStatusType reads as Added.
    /// </summary>
    public enum SyncStatusType
    {
        Added = 0,
        Wait = 1,
        Sent = 2,
    }

    /// <summary>
    /// Only Empty is numbered; the rest follow in order as WorldWide = 1, SingleCountry = 2 and
    /// List = 3.
    /// </summary>
    public enum CountryDisplayType
    {
        Empty = 0,
        WorldWide,
        SingleCountry,
        List,
    }

    /// <summary>
    /// Databar is the zero and default member.
    /// </summary>
    public enum LogisticItemType
    {
        Databar = 0,
        Multipack = 1,
        Multilevel = 2,
    }

    public enum TabType
    {
        ProductSafety = 0,
        AuthenticityCheck = 1,
        ProductInsights = 2,
    }

    /// <summary>
    /// None is 2, not 0, so the default SupplierRole is General and an unset value never reads as
    /// None.
    /// </summary>
    public enum SupplierRole
    {
        General = 0,
        Fabricant = 1,

        None = 2,
    }

    /// <summary>
    /// Values are contiguous from FirstStart = 0 to VideoComplete = 41.
    /// </summary>
    public enum UserActionType
    {
        FirstStart = 0,
        ViewHowTo = 1,
        ViewAboutUs = 2,
        ViewSettings = 3,
        SaveSettings = 4,
        ChangePassword = 5,
        ViewPrivacySettings = 6,
        SavePrivacySettings = 7,
        OpenLiveChat = 8,
        SendMessage = 9,
        NoBarcodeViewBrands = 10,
        NoBarcodeSelectBrand = 11,
        NoBarcodeEnterNumber = 12,
        ScanProduct = 13,
        AuthenticationResult = 14,
        ViewTab = 15,
        ViewImage = 16,
        ViewOriginalImage = 17,
        ViewLabel = 18,
        ViewVideo = 19,
        NetworkError = 20,
        ReportSent = 21,
        ViewHistory = 22,
        StartRegistrationProcess = 23,
        FinishRegistrationProcess = 24,
        OpenLink = 25,
        FollowFacebook = 26,
        RateProduct = 27,
        RegisterFacebook = 28,
        UserRegistration = 29,
        RegisterProduct = 30,
        EnterProductInformation = 31,
        Gift = 32,
        AmbassadorActivation = 33,
        AgreementAccepted = 34,
        CCFRContest = 35,
        ChatAccepted = 36,
        RequestExtendedWarranty = 37,
        SubmitPurchase = 38,
        PurchasePhoto = 39,
        VideoClick = 40,
        VideoComplete = 41
    }

    /// <summary>
    /// Outcome is the zero and default member.
    /// </summary>
    public enum MessageType
    {
        Outcome = 0,
        Income = 1,
    }

    /// <summary>
    /// ChatClosed is the zero and default member.
    /// </summary>
    public enum ClientStatus
    {
        ChatClosed = 0,
        ChatOpened = 1,
    }

    public enum PushAction
    {
        Subscribe = 0,
        Unsubscribe = 1,
    }

    /// <summary>
    /// None is the zero and default member.
    /// </summary>
    public enum WarrantyProcess
    {
        None = 0,
        Purchase = 1,
        ByReceipt = 2,
        BySerialNumber = 3,
        ExtendedWarranty = 4,
        ActivationCode = 5,
    }

    /// <summary>
    /// None is 5, so the default PurchaseStatus is Pending rather than None.
    /// </summary>
    public enum PurchaseStatus
    {
        Pending = 0,
        Accepted = 1,
        Rejected = 2,
        WarrantyMonitoring = 3,
        Expired = 4,
        None = 5,
    }
}
