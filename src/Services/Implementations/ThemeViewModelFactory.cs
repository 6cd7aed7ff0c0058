/*
 * Creates a ThemeViewModel for a given theme model, giving each one the file storage service this
 * factory received, so callers supply only the theme.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class ThemeViewModelFactory : IThemeViewModelFactory
    {
        private readonly IFileStorageService _fileStorageService;

        public ThemeViewModelFactory(IFileStorageService fileStorageService)
        {
            _fileStorageService = fileStorageService;
        }

        public ThemeViewModel Create(ThemeModel theme)
        {
            return new ThemeViewModel(_fileStorageService, theme);
        }
    }
}
