using Elsavan.Core;
using System.Threading.Tasks;
using Polly;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Elsavan.Utility;

namespace Elsavan.ViewModels
{
    /// <summary>
    /// Holds no state of its own; anything the view binds to must come from BaseViewModel.
    /// </summary>
    public class CommunicationViewModel : BaseViewModel
    {
        public CommunicationViewModel()
        {
            
        }

        /// <summary>
        /// Lifecycle hook with no work at present.
        /// </summary>
        public void Appearing()
        {
        }

        /// <summary>
        /// No await inside, so the returned task is already complete.
        /// </summary>
        public async Task Disappearing()
        {
        }
    }

}
