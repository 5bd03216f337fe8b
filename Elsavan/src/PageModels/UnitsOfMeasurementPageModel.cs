/*
 * Lets the user pick Imperial or Metric units from a popup action sheet and stores the choice in
 * the injected user settings, changing the setting only when it differs.
 */
using Rg.Plugins.Popup.Services;
using Elsavan.Controls.Popups;
using Elsavan.Core.Contracts;
using Elsavan.Core.Services;
using Elsavan.Utility.Globalization.Resx;

namespace Elsavan.PageModels
{
    public class UnitsOfMeasurementPageModel : BasePageModel
    {
        private IUserSettings _settings;

        public UnitsOfMeasurementPageModel(IUserSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Returns once the popup is shown, not when a choice is made; the selection is applied
        /// later inside the CompletionEvent handler.
        /// </summary>
        public async void DisplayActionSheet()
        {
            var modal = new ModalActionSheetPage(AppResources.SelectUnitsOfMeasurement, new string[] { AppResources.ImperialUS,AppResources.Metric }, AppResources.Cancel, null);
            modal.CompletionEvent += (sender, args) =>
            {
                var choice = args.SelectedOption;
                if (choice == null) return;

                // Options are matched against the same localized resource strings used to build
                // the sheet.
                if (choice.Equals(AppResources.Metric))
                {
                    // An unchanged choice returns early, so the setter is never called.
                    if (_settings.UnitsOfMeasureSelection == UnitsOfMeasure.Metric) return;

                    _settings.UnitsOfMeasureSelection = UnitsOfMeasure.Metric;
                }
                else if (choice.Equals(AppResources.ImperialUS))
                {
                    if (_settings.UnitsOfMeasureSelection == UnitsOfMeasure.Imperial) return;

                    _settings.UnitsOfMeasureSelection = UnitsOfMeasure.Imperial;
                }
            };

            await PopupNavigation.Instance.PushAsync(modal, true);

            return;
        }
    }
}
