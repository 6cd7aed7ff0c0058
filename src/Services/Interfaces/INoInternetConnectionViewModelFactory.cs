/*
 * Declares a factory interface that has no members.
 */
namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface INoInternetConnectionViewModelFactory
    {
    }
}
