/*
 * Shows why licensing or registration failed and lets the user quit the app. Init accepts either a
 * LicenseStatus, which DisplayErrorMessage turns into text, or a plain string used as the message
 * as it is; any other data leaves ErrorMessage unchanged. The close command ends the whole process
 * instead of navigating away.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Mercury.Licensing.Infrastructure;
using Xamarin.Forms;
using Mercury.Licensing.Infrastructure.Models;

namespace Elsavan.PageModels
{
    public class RegistrationErrorPageModel : BasePageModel
    {
        private string _errorMessage;
        private string _buttonText;
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// The command needs no parameter and can always run, as no CanExecute delegate is given.
        /// </summary>
        public RegistrationErrorPageModel() : base()
        {
            CloseCommand = new Command(CloseApp);
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Both checks run, but one object cannot be both types, so at most one of them sets
            // the message.
            if (initData is LicenseStatus status)
            {
                DisplayErrorMessage(status);
            }

            if (initData is string message)
            {
                // A null init data matches neither pattern, so the message stays at its previous
                // value.
                ErrorMessage = message;
            }
        }

        private void CloseApp()
        {
            // Terminates the process at once with exit code 0; no page is popped and the app is
            // not left in the background.
            System.Environment.Exit(0);
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // Skips the change notification when the same text is assigned again, e.g. a
                // second Init with the same status.
                if (value != _errorMessage)
                {
                    _errorMessage = value;
                    RaisePropertyChanged(nameof(ErrorMessage));
                }
            }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                // Same rule as ErrorMessage: a notification is raised only when the text actually
                // changes.
                if (value != _buttonText)
                {
                    _buttonText = value;
                    RaisePropertyChanged(nameof(ButtonText));
                }
            }
        }

        private void DisplayErrorMessage(LicenseStatus status)
        {
            // Only InvalidDealer and Invalid get fixed English sentences; every other listed
            // status shows its enum member name, e.g. Expired shows "Expired" and
            // TrialPeriodExpired shows "TrialPeriodExpired".
            switch (status)
            {
                case LicenseStatus.InvalidDealer:
                    ErrorMessage = "Invalid Dealer Number";
                    break;
                case LicenseStatus.Invalid:
                    ErrorMessage = "Invalid License Key";
                    break;
                case LicenseStatus.NotFound:
                    ErrorMessage = LicenseStatus.NotFound.ToString();
                    break;
                case LicenseStatus.InsufficientQuantity:
                    ErrorMessage = LicenseStatus.InsufficientQuantity.ToString();
                    break;
                case LicenseStatus.NotAuthorized:
                    ErrorMessage = LicenseStatus.NotAuthorized.ToString();
                    break;
                case LicenseStatus.Expired:
                    ErrorMessage = LicenseStatus.Expired.ToString();
                    break;
                case LicenseStatus.InvalidActivationKey:
                    ErrorMessage = LicenseStatus.InvalidActivationKey.ToString();
                    break;
                case LicenseStatus.MaxActivationsReached:
                    ErrorMessage = LicenseStatus.MaxActivationsReached.ToString();
                    break;
                case LicenseStatus.AlreadyActivated:
                    ErrorMessage = LicenseStatus.AlreadyActivated.ToString();
                    break;
                case LicenseStatus.RequestError:
                    ErrorMessage = LicenseStatus.RequestError.ToString();
                    break;
                case LicenseStatus.DeviceNotRegistered:
                    ErrorMessage = LicenseStatus.DeviceNotRegistered.ToString();
                    break;
                case LicenseStatus.DeviceDeactivated:
                    ErrorMessage = LicenseStatus.DeviceDeactivated.ToString();
                    break;
                case LicenseStatus.ServerError:
                    ErrorMessage = LicenseStatus.ServerError.ToString();
                    break;
                case LicenseStatus.MaxTrialPeriodAllowancesReached:
                    ErrorMessage = LicenseStatus.MaxTrialPeriodAllowancesReached.ToString();
                    break;
                case LicenseStatus.DeviceCountryMismatch:
                    ErrorMessage = LicenseStatus.DeviceCountryMismatch.ToString();
                    break;
                case LicenseStatus.ActivationsUsedLessThanRequired:
                    ErrorMessage = LicenseStatus.ActivationsUsedLessThanRequired.ToString();
                    break;
                case LicenseStatus.TrialPeriodExpired:
                    ErrorMessage = LicenseStatus.TrialPeriodExpired.ToString();
                    break;
                default:
                    // Any status not listed, including an integer cast to LicenseStatus, throws
                    // here, and the exception passes up through Init.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
