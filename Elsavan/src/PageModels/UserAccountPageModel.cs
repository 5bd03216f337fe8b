/*
 * Logs the user out. It deletes every stored dealer registration and vessel authentication, then
 * swaps the app's root navigation to the container named "VesselRegistration".
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Elsavan.Database.Models;
using Elsavan.Navigation;
using FreshMvvm;
using Xamarin.Forms;
using Elsavan.Utility.Attributes;
using Elsavan.Database;
using Xamarin.Forms.Internals;

namespace Elsavan.PageModels
{
	public class UserAccountPageModel : BasePageModel
	{
		private IDatabaseRepository<DealerRegistration> _dealerRegistrationDatabaseRepository;
		private IDatabaseRepository<VesselAuthentication> _vesselAuthenticationDatabaseRepository;

		public UserAccountPageModel(IDatabaseRepository<DealerRegistration> dealerRegistrationDatabaseRepository, IDatabaseRepository<VesselAuthentication> vesselAuthenticationDatabaseRepository)
		{
			_dealerRegistrationDatabaseRepository = dealerRegistrationDatabaseRepository;
			_vesselAuthenticationDatabaseRepository = vesselAuthenticationDatabaseRepository;
			LogoutCommand = new Command(async () => { await Logout(); });
		}

		public ICommand LogoutCommand { get; private set; }

		private async Task Logout()
		{
			await _dealerRegistrationDatabaseRepository.DeleteAll();

			await _vesselAuthenticationDatabaseRepository.DeleteAll();

			// In FreshMvvm, constructing the container registers it as a navigation service under
			// "VesselRegistration". SwitchOutRootNavigation then finds it by that name. Both
			// deletes finish before the switch.
			var vesselAuthPage = new FreshNavigationContainer(
				FreshPageModelResolver
					.ResolvePageModel<VesselAuthenticationPageModel>(), "VesselRegistration");

			CoreMethods.SwitchOutRootNavigation("VesselRegistration");
		}
	}
}
