/*
 * Holds one license's keys, hardware binding, expiry, validation schedule and one-time extension
 * state, and exposes them for data binding. Each stored value sits in a private field behind a
 * setter that raises PropertyChanged only when the value actually changes. The ExpirationDate and
 * LastValidationDate setters also announce the computed properties that read them. Computed
 * members such as DaysLeft, IsExpired and the extension figures read DateTime.Now on each access,
 * so their results drift with the clock while no event fires until a stored value changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Mercury.Licensing.Infrastructure.Models;

namespace Elsavan.Core.Models.License
{
    /// <summary>
    /// The attribute lets serializers that honour it persist the private fields below.
    /// </summary>
    [Serializable]
    public class License : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// A new license starts in the None state, so DaysLeft and ExtensionDaysRemaining return 0
        /// until a status is assigned.
        /// </summary>
        private LicenseStatus _status = LicenseStatus.None;
        private string _dealerNumber;
        private string _licenseKey;
        private string _activationKey;
        private string _hardwareId;
        private DateTime _expirationDate;
        private DateTime _lastValidationDate;

        private int _extensionLength;
        private int _validationInterval;

        private bool _usedExtension;
        private DateTime _extensionStartDate;

        public string DealerNumber
        {
            get { return _dealerNumber; }
            set
            {
                // The inequality check means that assigning the same value raises no event; the
                // other stored properties follow this pattern.
                if (_dealerNumber != value)
                {
                    _dealerNumber = value;
                    OnPropertyChanged();
                }
            }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                if (_licenseKey != value)
                {
                    _licenseKey = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ActivationKey
        {
            get { return _activationKey; }
            set
            {
                if (_activationKey != value)
                {
                    _activationKey = value;
                    OnPropertyChanged();
                }
            }
        }

        public string HardwareId
        {
            get { return _hardwareId; }
            set
            {
                if (_hardwareId != value)
                {
                    _hardwareId = value;
                    OnPropertyChanged();
                }
            }
        }


        public DateTime ExpirationDate
        {
            get { return _expirationDate; }
            set
            {
                if (_expirationDate != value)
                {
                    _expirationDate = value;
                    OnPropertyChanged();
                    // DaysLeft is computed from this date, so its change is announced by name;
                    // otherwise bound views would keep showing the old count.
                    OnPropertyChanged(nameof(DaysLeft));
                }
            }
        }

        public DateTime LastValidationDate
        {
            get { return _lastValidationDate; }
            set
            {
                if (_lastValidationDate != value)
                {
                    _lastValidationDate = value;
                    OnPropertyChanged();
                    // The three values below are all derived from the last validation date, and
                    // bound views would not refresh them without these extra notifications.
                    OnPropertyChanged(nameof(DaysSinceLastValidation));
                    OnPropertyChanged(nameof(ValidationRequiredByDate));
                    OnPropertyChanged(nameof(DaysRemainingUntilValidationRequired));
                }
            }
        }

        public int DaysRemainingUntilValidationRequired
        {
            get
            {
                // Worked example: with a 30-day interval and 12 whole days since validation this
                // gives 18; once the interval is overrun the result goes negative.
                return (ValidationInterval - DaysSinceLastValidation);
            }
        }

        public DateTime ValidationRequiredByDate
        {
            get
            {
                return LastValidationDate.AddDays(ValidationInterval);
            }
        }

        public int DaysSinceLastValidation
        {
            get
            {
                // TimeSpan.Days keeps only whole days, so 2 days and 23 hours since validation
                // counts as 2.
                return DateTime.Now.Subtract(LastValidationDate).Days;
            }
        }

        public bool IsExpired
        {
            get
            {
                // The comparison uses local time, so the license counts as expired from the exact
                // stored moment, not at the end of that day.
                return (ExpirationDate < DateTime.Now);
            }
        }

        public int DaysLeft
        {
            get
            {
                // Only Valid and Extended licenses report a count, and any other status yields 0;
                // past expiry the truncated span gives 0 or a negative count.
                if (Status == LicenseStatus.Valid || Status == LicenseStatus.Extended)
                {
                    return ExpirationDate.Subtract(DateTime.Now).Days;
                }
                return 0;
            }
        }

        public int ExtensionLength
        {
            get { return _extensionLength; }
            set
            {
                if (_extensionLength != value)
                {
                    _extensionLength = value;
                    OnPropertyChanged();
                }
            }
        }

        public int ValidationInterval
        {
            get { return _validationInterval; }
            set
            {
                if (_validationInterval != value)
                {
                    _validationInterval = value;
                    OnPropertyChanged();
                }
            }
        }



        public LicenseStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool UsedExtension
        {
            get { return _usedExtension; }
            set
            {
                if (_usedExtension != value)
                {
                    _usedExtension = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime ExtensionStartDate
        {
            get { return _extensionStartDate; }
            set
            {
                if (_extensionStartDate != value)
                {
                    _extensionStartDate = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime ExtensionExpirationDate
        {
            get
            {
                // Worked example: a start at 14:30 with a length of 3 gives that day's midnight
                // plus 4 days, and subtracting a minute yields 23:59 on the third day after the
                // start day, so the extension covers whole calendar days.
                var lastDay = ExtensionStartDate.Date.AddDays(ExtensionLength + 1);
                return lastDay.AddMinutes(-1);
            }
        }

        public DateTime LastDayInExtensionPeriod
        {
            get
            {
                return ExtensionExpirationDate;
            }
        }
        #endregion
        #region Methods
        public bool IsExtensionExpired
        {
            get
            {
                // An extension that was never used is not reported as expired, whatever the dates
                // say.
                if (!UsedExtension) { return false; }
                return (DateTime.Now > ExtensionExpirationDate);
            }
        }

        public int ExtensionDaysRemaining
        {
            get
            {
                // This counts only while the status is Extended and the period is still running;
                // because the span is truncated, the last partial day reads as 0.
                if (Status == LicenseStatus.Extended && !IsExtensionExpired)
                {
                    return ExtensionExpirationDate.Subtract(DateTime.Now).Days;
                }
                return 0;
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name when no argument is given;
            // derived properties pass their names with nameof.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Interfaces
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
