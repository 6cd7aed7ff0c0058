/*
 * Declares a theme-picker view model. It holds an observable list of ThemeViewModel items and a
 * selected theme, loads themes asynchronously, selects by title, saves the choice and cleans up.
 * It carries a settable CancellationToken.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
   public interface IChangeThemeViewModel
   {
      ObservableCollection<ThemeViewModel> Themes { get; set; }
      ThemeViewModel SelectedTheme { get; set; }
      CancellationToken Token { get; set; }
      Task InitializeThemes();
      void SelectTheme(string title);
      void SaveTheme();
      void Cleanup();
   }
}
