/*
 * Declares a view model for a new-version notice: whether a newer version exists, its description,
 * and commands to download or close, with async initialization and cleanup.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
   public interface INewVersionCheckViewModel
   {
      bool IsNewerVersionNotificationVisible { get; }
      bool IsNewVersionAvailable { get; set; }
      string NewVersionDescription { get; }
      ICommand DownloadNewVersionCommand { get; }
      ICommand CloseCommand { get; }

      Task Initialize();
      void Cleanup();
   }
}
