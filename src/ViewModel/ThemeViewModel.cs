/*
 * Wraps one theme for display in a list. It exposes the theme's title, biography, accent brush and
 * logo path, plus the checked and first-item flags that raise change notifications for the view.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System.Windows.Media;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class ThemeViewModel: ViewModelBase
    {
        private readonly IFileStorageService _fileStorageService;

        private bool _isChecked;
        private bool _isFirstItem;
        private ThemeModel _theme;

        public ThemeViewModel(IFileStorageService fileStorageService, ThemeModel theme)
        {
            _fileStorageService = fileStorageService;
            _theme = theme;
        }

        public ThemeModel Theme
        {
            get => _theme;
            set => Set(ref _theme, value);
        }

        public bool IsChecked
        {
            get => _isChecked;
            set => Set(ref _isChecked, value);
        }

        public bool IsFirstItem
        {
            get => _isFirstItem;
            set => Set(ref _isFirstItem, value);
        }

        /// <summary>
        /// Returns the stored asset for the theme's logo download link when one is set, otherwise
        /// the bundled logo beside the assembly. Because it is computed on every read,
        /// UpdateImageSource must be called to make bindings read it again.
        /// </summary>
        public string ImageSource //logo
        {
            get
            {
                if (!String.IsNullOrEmpty(Theme.LogoAssetDownloadLink))
                {
                    return _fileStorageService.GetAsset(Theme.LogoAssetDownloadLink);
                }

                return GetLannoliaLogoImage();
            }
        }
        
        public string Title => Theme.Title;
        public string Biography => Theme.Biography;
        
        /// <summary>
        /// Theme.AccentColor holds hex without the leading #; for "FF8800" the converter gets
        /// "#FF8800". A new brush is created on every read.
        /// </summary>
        public SolidColorBrush AccentColor => (SolidColorBrush)new BrushConverter().ConvertFrom("#" + Theme.AccentColor);

        public void UpdateImageSource()
        {
            RaisePropertyChanged(nameof(ImageSource));
        }

        private string GetLannoliaLogoImage()
        {
            // The path is built from the assembly's folder, so the fallback image is found
            // wherever the add-in is installed.
            return PathHelper.GetAssemblyLocation() + @"\Resources\logoLannoliaTheme.png";
        }
    }
}
