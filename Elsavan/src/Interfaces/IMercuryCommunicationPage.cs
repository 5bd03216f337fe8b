using System.Windows.Input;

namespace Elsavan.Interfaces
{
    /// <summary>
    /// A page model that drives the communication popup (CommunicationView binds to these).
    /// </summary>
    public interface IMercuryCommunicationPage
    {
        string CommunicationTitleText { get; set; }

        bool IsScanning { get; set; }

        string Status { get; set; }

        double Progress { get; set; }

        string CancelButtonText { get; set; }

        ICommand CancelTapCommand { get; set; }

        void AdjustProgress(decimal value);
    }
}
