/*
 * Declares license client operations; only RegisterLicense and ReleaseLicense are asynchronous,
 * while Extend returns a License directly.
 */
using Mercury.Licensing.Infrastructure.Models;
using Elsavan.Core.Models.License;
using System;
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface ILicenseClientService
    {
        License License { get; }

        bool IsRegistered { get; }

        License Extend();

        bool IsValidLicenseKey(string licenseKey);

        Task<License> RegisterLicense(string dealerNumber, string licenseKey);

        /// <summary>
        /// The tuple elements are unnamed, so callers read Item1 and Item2 or deconstruct them.
        /// </summary>
        ValueTuple<bool, LicenseStatus> VerifyLicenseKey(string licenseKey);

        Task<bool> ReleaseLicense();
    }
}
