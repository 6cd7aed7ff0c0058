/*
 * Declares one method that builds a ThemeViewModel from a ThemeModel, so callers need not
 * construct theme view models themselves.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
   public interface IThemeViewModelFactory
   {
      ThemeViewModel Create(ThemeModel theme);
   }
}
