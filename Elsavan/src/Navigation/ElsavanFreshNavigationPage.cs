/*
 * A navigation container that changes the back button on its root page only. There it asks the
 * user to confirm leaving the app instead of popping. Deeper stacks keep the default behaviour.
 */
using Elsavan.Controls.Popups;
using Elsavan.Core.Contracts;
using FreshMvvm;
using Rg.Plugins.Popup.Services;
using Elsavan.Utility.Globalization.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elsavan.Navigation
{
	public class ElsavanFreshNavigationPage : FreshNavigationContainer
	{
		public ElsavanFreshNavigationPage(Page page, string navigationContainerName) : base(page, navigationContainerName)
		{
		}

		public ElsavanFreshNavigationPage(Page page) : base(page)
		{
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the press as handled, so the root page stays. The popup is
			// pushed later on the main thread. "Yes" resolves IMethods and calls CloseApplication;
			// "No" has no action.
			if (Navigation.NavigationStack.Count == 1)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
						AppResources.Exit,
						AppResources.ExitTheApplication,
						AppResources.Yes,
						async () =>
						{
							var closeApplication = DependencyService.Get<IMethods>();
							await closeApplication?.CloseApplication();
						},
						AppResources.No,
						null),true);
				});

				return true;
			}

			return base.OnBackButtonPressed();
		}
	}
}
