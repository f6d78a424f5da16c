// Stand-in of the host SDK: what a plug-ins menu button hands to its callback.
namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string title, string message, object owner);
    }

    public interface IReceiptPrinter
    {
    }
}
