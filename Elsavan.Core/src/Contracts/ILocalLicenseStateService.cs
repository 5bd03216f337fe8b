/*
 * Declares one method that takes a License and returns nothing.
 */
using Elsavan.Core.Models.License;

namespace Elsavan.Core.Contracts
{
    public interface ILocalLicenseStateService
    {
        void UpdateLicenseState(License license);
    }
}
