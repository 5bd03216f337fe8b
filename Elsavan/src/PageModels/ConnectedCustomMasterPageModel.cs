using System.Windows.Input;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Views.Models;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
    /// <summary>
    /// Side menu while a module is connected: the main menu with a "back to scan home" entry
    /// before log out. App acts on the chosen entry's command.
    /// </summary>
    public class ConnectedCustomMasterPageModel : CustomMasterPageModel
    {
        public ConnectedCustomMasterPageModel()
        {
            BackToScanHomeCommand = new Command(() => { });

            MasterPageOptions.Insert(MasterPageOptions.Count - 1, new HeaderAndSubTextOption
            {
                MainText = AppResources.BackToScanHome,
                Command = BackToScanHomeCommand
            });
        }

        public ICommand BackToScanHomeCommand { get; private set; }
    }
}
