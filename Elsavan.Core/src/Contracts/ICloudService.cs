/*
 * Declares the cloud contract: sign-in state, license registration and release, dealer lookup,
 * per-device task lists, and firmware and status checks by serial number. Apart from SetParent,
 * every method returns a Task, and every property is read-only.
 */
using Mercury.Licensing.Infrastructure.Models;
using Elsavan.Core.Models.License;
using Elsavan.Core.Models.UserProfile;
using Elsavan.Core.Services.Cloud;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface ICloudService
    {
        /// <summary>
        /// Returns a named tuple, so callers can read isSuccessful and error directly or
        /// deconstruct them.
        /// </summary>
        Task<(bool isSuccessful, string error)> LoginAsync();

        bool IsUserAuthenticated { get; }

        string UserId { get; }

        string UserProvider { get; }

        string AppVersion { get; }

        Task LogOut();

        /// <summary>
        /// Takes an untyped object, so the signature puts no constraint on what is passed.
        /// </summary>
        void SetParent(object parent);

        Task<LicenseResponse> RegisterLicense(LicenseRequest licenseRequest);

        Task<bool> ReleaseLicense(LicenseRequest licenseRequest);

        Task<DealerInfoResponse> GetDealerInfo(string dealerNumber, string activationKey);

        UserProfileData UserProfile { get; }

        Task<List<ConfigTask>> GetTasksForId(string deviceId);

        Task<FirmwareCheckResponse> DeviceFirmwareCheck(string serialNumber);

        Task<DeviceStatusCheckResponse> DeviceStatusCheck(string serialNumber);
    }
}
