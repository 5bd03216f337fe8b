/*
 * Stores a DealerInfoResponse through IPropertyManager as five string entries, one key per field,
 * and rebuilds the object from those entries on load. Save, Load and Clear all use the same five
 * keys, so adding a field means adding a key and handling it in all three.
 */
using Elsavan.Core.Contracts;
using Elsavan.Utility.SystemLog;
using Mercury.Licensing.Infrastructure.Models;
using System;

namespace Elsavan.Core.Services.License
{
    /// <summary>
    /// Persists the dealer details as separate string properties, like LicenseStorageService.
    /// Load always gives an object; fields never saved read back as null.
    /// </summary>
    public class DealerInfoStorageService : ILocalStorageService<DealerInfoResponse>
    {
        private readonly IPropertyManager _helper;
        private readonly ISystemLog _systemLog;
        private readonly string _dealerNameKey = "DealerInfoDealerName";
        private readonly string _address1Key = "DealerInfoAddress1";
        private readonly string _cityKey = "DealerInfoCity";
        private readonly string _stateKey = "DealerInfoState";
        private readonly string _zipKey = "DealerInfoZip";

        public DealerInfoStorageService(ISystemLog systemLog, IPropertyManager helper)
        {
            _systemLog = systemLog;
            _helper = helper;
        }

        /// <summary>
        /// Writes null to each key, so a later Load returns an object whose fields are all null.
        /// </summary>
        public void Clear()
        {
            _helper.SetProperty(_dealerNameKey, null);
            _helper.SetProperty(_address1Key, null);
            _helper.SetProperty(_cityKey, null);
            _helper.SetProperty(_stateKey, null);
            _helper.SetProperty(_zipKey, null);
        }

        public void Save(DealerInfoResponse model)
        {
            // Each field is written separately, so if one write throws, the earlier fields stay
            // saved; e.g. a failure on City leaves DealerName and Address1 stored. A null model
            // throws at the first write and is logged and rethrown the same way.
            try
            {
                _helper.SetProperty(_dealerNameKey, model.DealerName);
                _helper.SetProperty(_address1Key, model.Address1);
                _helper.SetProperty(_cityKey, model.City);
                _helper.SetProperty(_stateKey, model.State);
                _helper.SetProperty(_zipKey, model.Zip);
            }
            catch (Exception)
            {
                _systemLog.Error("DealerInfoStorageService.Save: Error saving dealer info.");
                throw;
            }
        }

        public DealerInfoResponse Load()
        {
            return new DealerInfoResponse
            {
                DealerName = _helper.GetProperty(_dealerNameKey),
                Address1 = _helper.GetProperty(_address1Key),
                City = _helper.GetProperty(_cityKey),
                State = _helper.GetProperty(_stateKey),
                Zip = _helper.GetProperty(_zipKey)
            };
        }
    }
}
