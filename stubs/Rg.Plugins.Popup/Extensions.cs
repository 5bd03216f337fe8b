// Stand-in for the namespace Rg.Plugins.Popup.Extensions, which the app imports but uses nothing from.
namespace Rg.Plugins.Popup.Extensions
{
    public static class PopupExtensions
    {
    }
}
