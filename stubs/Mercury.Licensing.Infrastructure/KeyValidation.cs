// Stand-in for the maker's licensing library Mercury.Licensing.Infrastructure: key validation services.
// The real key scheme is not known here, so no licence key and no activation key is ever accepted.
using System;

namespace Mercury.Licensing.Infrastructure.Interfaces
{
    public interface ILicenseTemplateService { }

    public interface IPublicKeyService { }

    public interface IKeyValidationService
    {
        bool IsValidLicenseKey(string licenseKey);
        bool IsValidActivationKey(string activationKey, string licenseKey, string hardwareId);
        DateTime GetExpirationDate(string activationKey);
    }
}

namespace Mercury.Licensing.Infrastructure.Services
{
    using Mercury.Licensing.Infrastructure.Interfaces;

    public class LicenseTemplateService : ILicenseTemplateService { }

    public class PublicKeyService : IPublicKeyService { }

    public class KeyValidationService : IKeyValidationService
    {
        public KeyValidationService(ILicenseTemplateService licenseTemplateService, IPublicKeyService publicKeyService) { }

        public bool IsValidLicenseKey(string licenseKey) => false;

        public bool IsValidActivationKey(string activationKey, string licenseKey, string hardwareId) => false;

        public DateTime GetExpirationDate(string activationKey) => DateTime.MinValue;
    }
}
