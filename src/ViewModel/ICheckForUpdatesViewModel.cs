/*
 * Declares an update-check dialog view model: a title, the new version string, and visibility
 * flags for the spinner, the buttons and an admin notice. It also exposes the check, download and
 * cleanup operations.
 */
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
   public interface ICheckForUpdatesViewModel
   {
      bool IsSpinnerVisible { get; set; }
      bool IsDoneButtonVisible { get; set; }
      bool IsDownloadNowButtonVisible { get; set; }
      string PopupTitle { get; set; }
      string NewVersion { get; set; }
      bool IsAdminNotificationVisible { get; }
      Task CheckForUpdates();
      void DownloadTheNewVersion();
      void Cleanup();
   }
}
