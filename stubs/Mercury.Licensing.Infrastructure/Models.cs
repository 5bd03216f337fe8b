// Stand-in for the maker's licensing library Mercury.Licensing.Infrastructure: the models the app exchanges with the licensing server.
using System;

namespace Mercury.Licensing.Infrastructure.Models
{
    /// <summary>
    /// Every value the project uses. Names the code sets under one name and reads under another
    /// share a value: InvalidKey (set by VerifyLicenseKey) is read as InvalidLicenseKey, and
    /// Success (registration), Valid (local state) and Licensed (vessel registration) are one state.
    /// No switch lists two names of one value. Stored as int: keep the order.
    /// </summary>
    public enum LicenseStatus
    {
        None,
        Valid,
        Success = Valid,
        Licensed = Valid,
        Extended,
        NetworkError,
        Error,
        Revoked,
        InvalidLicenseKey,
        InvalidKey = InvalidLicenseKey,
        Halted,
        NotFound,
        ExpiredEval,
        Timeout,
        NoActivation,
        MachineNotActivated,
        VerificationCode,
        NotRegistered,
        InvalidActivationKey,
        InvaliDateTime,
        ExpiredLicenseKey,
        GraceValidationPeriod,
        FailedValidation,
        InvalidDealer,
        InvalidKeyType,
        TrialConversionRequired,
        UpgradeRequired,
        Invalid,
        InsufficientQuantity,
        NotAuthorized,
        Expired,
        MaxActivationsReached,
        AlreadyActivated,
        RequestError,
        DeviceNotRegistered,
        DeviceDeactivated,
        ServerError,
        MaxTrialPeriodAllowancesReached,
        DeviceCountryMismatch,
        ActivationsUsedLessThanRequired,
        TrialPeriodExpired,
        InvalidDealerNumber,
        FileModifiedByUser,
        Unlicensed,
        SystemClockManipulationDetected,
        SubscriptionExpired,
        RequiresOnlineValidation,
        InExtension,
        InactiveDealer,
        LicensesExceeded,
        DeviceBlacklisted,
        LicenseKeyBlacklisted,
        LicenseKeyToAccountInvalid,
        InactiveSubscription,
        VersionMismatch
    }

    public class Version
    {
        public Version(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Build { get; }
    }

    public class LicenseRequest
    {
        public string ActivationKey { get; set; }
        public string MachineName { get; set; }
        public string DealerNumber { get; set; }
        public string LicenseKey { get; set; }
        public string HardwareId { get; set; }
        public string ProductCode { get; set; }
        public Version Version { get; set; }
    }

    public class LicenseResponse
    {
        public string ActivationKey { get; set; }
        public LicenseStatus Status { get; set; }
        public DateTime ServerDateUTC { get; set; }
    }

    public class DealerInfoResponse
    {
        public string DealerName { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }
}
