/*
 * Registers the app with a dealer number and license key. Submit takes a tap lock, checks both
 * fields and shows an activity popup. It then checks the internet connection and server reach and
 * verifies the key. Login signs in through the cloud service and registers the license; a Licensed
 * result swaps the root navigation to "MainMasterDetail". The failure paths release the lock,
 * remove the popup and set ErrorMessage.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Elsavan.Core.Contracts;
using Elsavan.Utility.Attributes;
using Elsavan.Controls.Popups;
using Rg.Plugins.Popup.Services;
using Elsavan.Database.Models;
using Elsavan.Database;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Core.Models.License;
using Elsavan.Core.Models;
using Mercury.Licensing.Infrastructure.Models;
using Polly;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Elsavan.PageModels
{
	public class VesselAuthenticationPageModel : BasePageModel
	{
		private string _dealerNumber;
		private string _licenseKey;
		private string _errorMessage;
		private bool _submitButtonEnabled;
		private readonly ILicenseClientService _licenseClientService;
		private readonly ICloudService _cloudService;
		private readonly IInternetConnectionStatus _internetConnectionStatus;


		public VesselAuthenticationPageModel(ILicenseClientService licenseClientService, ICloudService cloudService, IInternetConnectionStatus internetConnectionStatus)
		{
			_licenseClientService = licenseClientService;
			_cloudService = cloudService;
			_internetConnectionStatus = internetConnectionStatus;
			SubmitCommand = new Command(async () => { await Submit(); });
		}

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);
		}

		public bool SubmitButtonEnabled
		{
			get => _submitButtonEnabled;
			set
			{
				_submitButtonEnabled = value;
				RaisePropertyChanged(nameof(SubmitButtonEnabled));
			}
		}

		public string DealerNumber
		{
			get => _dealerNumber;
			set
			{
				_dealerNumber = value;
				RaisePropertyChanged(nameof(DealerNumber));
			}
		}

		public string LicenseKey
		{
			get => _licenseKey;
			set
			{
				_licenseKey = value;
				RaisePropertyChanged(nameof(LicenseKey));
			}
		}

		/// <summary>
		/// Raises PropertyChanged only when the text actually changes.
		/// </summary>
		public string ErrorMessage
		{
			get => _errorMessage;
			set
			{
				if (value != _errorMessage)
				{
					_errorMessage = value;
					RaisePropertyChanged(nameof(ErrorMessage));
				}
			}
		}

		public ICommand SubmitCommand { get; private set; }

		private async Task Submit()
		{
			// If AcquireTapLock returns false the tap is ignored. The Licensed path keeps the lock
			// held while navigation switches.
			if (this.AcquireTapLock())
			{
				// Checked before the popup is pushed, so this return needs no PopAsync.
				if (string.IsNullOrWhiteSpace(DealerNumber) || string.IsNullOrWhiteSpace(LicenseKey))
				{
					ErrorMessage = "Dealer number and license key are required.";
					this.ReleaseTapLock();
					return;
				}

				await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator());
				// Clears any earlier error once the activity popup is showing.
				ErrorMessage = "";

				var firstInternetConnectionStatusModel = await _internetConnectionStatus.IsInternetConnected(false);

				if (!firstInternetConnectionStatusModel.IsInternetConnectionOnline)
				{
					ErrorMessage = AppResources.NoConnectionToTheInternet;
					this.ReleaseTapLock();
					await PopupNavigation.Instance.PopAsync();
				}
				else if (firstInternetConnectionStatusModel.ConnectionStatus == InternetConnectionStatusEnum.MercuryServerOffline)
				{
					ErrorMessage = AppResources.CanNotReachMercuryServers;
					this.ReleaseTapLock();
					await PopupNavigation.Instance.PopAsync();
				}
				else
				{
					// VerifyLicenseKey has already set ErrorMessage when it returns false.
					if (VerifyLicenseKey())
					{
						await Login();
					}
					else
					{
						this.ReleaseTapLock();
						await PopupNavigation.Instance.PopAsync();
					}
				}

			}
		}

		private async Task Login()
		{
			var loginResult =  await _cloudService.LoginAsync();

			if (loginResult.isSuccessful)
			{

				var result = await RegisterLicense();

				// On success the popup closes and navigation switches without releasing the tap
				// lock.
				if (result.Status == LicenseStatus.Licensed)
				{
					await PopupNavigation.Instance.PopAsync();
					GoToMain();
				}
				else
				{
					this.ReleaseTapLock();

					await PopupNavigation.Instance.PopAsync();
					SetErrorMessage(result.Status);
				}

			}
			else if (loginResult.error == "cancel")
			{
				// A "cancel" error closes the popup and clears the message instead of showing
				// LoginFailed.
				this.ReleaseTapLock();
				await PopupNavigation.Instance.PopAsync();
				ErrorMessage = "";
			}
			else if (loginResult.error == "cancel-subsection")
			{
				// For "cancel-subsection" the lock is released and Login runs again with the
				// activity popup still showing. On iOS it first waits 500 ms. Each repeat of this
				// result nests another call.
				this.ReleaseTapLock();
				if (Device.RuntimePlatform == Device.iOS)
				{
					await Task.Delay(500);
				}
				await Login();
			}
			else
			{
				// Any other error text is reported as a failed login.
				this.ReleaseTapLock();
				await PopupNavigation.Instance.PopAsync();
				ErrorMessage = AppResources.LoginFailed;
			}
			
		}

		void GoToMain()
		{
			// The root swap is posted to the main thread.
			Device.BeginInvokeOnMainThread(() => { CoreMethods.SwitchOutRootNavigation("MainMasterDetail"); });
		}

		private void SetErrorMessage(LicenseStatus status)
		{
			// Maps each LicenseStatus to the AppResources string of the same name. A status not
			// listed here throws ArgumentOutOfRangeException.
			switch (status)
			{
				case LicenseStatus.InvalidDealerNumber:
					ErrorMessage = AppResources.InvalidDealerNumber;
					break;
				case LicenseStatus.InvalidLicenseKey:
					ErrorMessage = AppResources.InvalidLicenseKey;
					break;
				case LicenseStatus.FileModifiedByUser:
					ErrorMessage = AppResources.FileModifiedByUser;
					break;
				case LicenseStatus.Unlicensed:
					ErrorMessage = AppResources.Unlicensed;
					break;
				case LicenseStatus.InvalidActivationKey:
					ErrorMessage = AppResources.InvalidActivationKey;
					break;
				case LicenseStatus.SystemClockManipulationDetected:
					ErrorMessage = AppResources.SystemClockManipulationDetected;
					break;
				case LicenseStatus.SubscriptionExpired:
					ErrorMessage = AppResources.SubscriptionExpired;
					break;
				case LicenseStatus.RequiresOnlineValidation:
					ErrorMessage = AppResources.RequiresOnlineValidation;
					break;
				case LicenseStatus.InExtension:
					ErrorMessage = AppResources.InExtension;
					break;
				case LicenseStatus.Licensed:
					ErrorMessage = AppResources.Licensed;
					break;
				case LicenseStatus.InactiveDealer:
					ErrorMessage = AppResources.InactiveDealer;
					break;
				case LicenseStatus.LicensesExceeded:
					ErrorMessage = AppResources.LicensesExceeded;
					break;
				case LicenseStatus.DeviceBlacklisted:
					ErrorMessage = AppResources.DeviceBlacklisted;
					break;
				case LicenseStatus.LicenseKeyBlacklisted:
					ErrorMessage = AppResources.LicenseKeyBlacklisted;
					break;
				case LicenseStatus.LicenseKeyToAccountInvalid:
					ErrorMessage = AppResources.LicenseKeyToAccountInvalid;
					break;
				case LicenseStatus.InactiveSubscription:
					ErrorMessage = AppResources.InactiveSubscription;
					break;
				case LicenseStatus.VersionMismatch:
					ErrorMessage = AppResources.VersionMismatch;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(status), status, null);
			}
		}

		private bool VerifyLicenseKey()
		{
			// The status is used only when the key fails verification.
			var (isVerified, status) = _licenseClientService.VerifyLicenseKey(LicenseKey);
			if (!isVerified)
			{
				SetErrorMessage(status);
			}

			return isVerified;
		}

		private async Task<License> RegisterLicense()
		{
			// The returned license's Status decides in Login whether navigation proceeds.
			return await _licenseClientService.RegisterLicense(DealerNumber, LicenseKey);
		}
	}
}
