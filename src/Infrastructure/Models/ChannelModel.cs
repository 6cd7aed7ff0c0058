/*
 * Bindable channel data for the view. Each download URL property has a matching Source property
 * that asks ViewModelLocator.FilesStoreService for the asset behind that URL on every read. A
 * Source value therefore changes in the view only when its change is raised. The background and
 * cover URL setters raise their Source at once, whereas the logo and template preview need the
 * Update methods. The default icon path comes from the channel type.
 */
using GalaSoft.MvvmLight;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class ChannelModel : NodeIdTitleModel
    {
        private string _backgroundDownloadUrl;
        public string BackgroundDownloadUrl
        {
            get { return _backgroundDownloadUrl; }
            set
            {
                Set(ref _backgroundDownloadUrl, value);
                // Raised on every set, even when Set found no change, so the image lookup runs
                // again.
                RaisePropertyChanged(() => BackgroundSource);
            }
        }
        /// <summary>
        /// Each read calls GetAsset afresh; nothing is cached here.
        /// </summary>
        public string BackgroundSource => ViewModelLocator.FilesStoreService.GetAsset(BackgroundDownloadUrl);
        public string CoverSource => ViewModelLocator.FilesStoreService.GetAsset(CoverDownloadUrl);
        public string ChannelsDefaultSource => GetImagePath();

        private string _logoDownloadUrl;
        public string LogoDownloadUrl
        {
            get { return _logoDownloadUrl; }
            // Unlike the background and cover setters, this does not raise LogoSource; call
            // UpdateLogoSource afterwards.
            set { Set(ref _logoDownloadUrl, value); }
        }
        public string LogoSource => ViewModelLocator.FilesStoreService.GetAsset(LogoDownloadUrl);

        private string _logoPosition;
        public string LogoPosition
        {
            get { return _logoPosition; }
            set
            {
                Set(ref _logoPosition, value);
            }
        }
        private bool _isHidden;
        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                Set(ref _isHidden, value);
            }
        }
        private bool _isPersonal;
        public bool IsPersonal
        {
            get { return _isPersonal; }
            set
            {
                Set(ref _isPersonal, value);
            }
        }
        private string _id;
        public string Id
        {
            get { return _id; }
            set { Set(ref _id, value); }
        }

        /// <summary>
        /// These raise only a change notice, so bindings read the Source again without its URL
        /// changing.
        /// </summary>
        public void UpdateBackgroundSource()
        {
            RaisePropertyChanged(() => BackgroundSource);
        }
        public void UpdateCoverSource()
        {
            RaisePropertyChanged(() => CoverSource);
        }
        public void UpdateLogoSource()
        {
            RaisePropertyChanged(() => LogoSource);
        }

        /// <summary>
        /// With no CurrentTemplateAsset, null is passed to GetAsset.
        /// </summary>
        public string TemplateChannelPreviewSource => ViewModelLocator.FilesStoreService.GetAsset(CurrentTemplateAsset?.PreviewDownloadLink);
        /// <summary>
        /// Type and CurrentTemplateAsset are plain properties: after setting CurrentTemplateAsset,
        /// call UpdateTemplatePreviewSource so bindings pick up the new preview, and note that
        /// changing Type does not refresh ChannelsDefaultSource.
        /// </summary>
        public ChannelTypes Type { get; set; }
        public TemplateAsset CurrentTemplateAsset { get; set; }
        private string _coverDownloadUrl;
        public string CoverDownloadUrl
        {
            get { return _coverDownloadUrl; }
            set
            {
                Set(ref _coverDownloadUrl, value);
                RaisePropertyChanged(() => CoverSource);
            }
        }
        private double _focusPointX;
        public double FocusPointX
        {
            get { return _focusPointX; }
            set
            {
                // The focus point setters skip the equality check and always raise their change.
                _focusPointX = value;
                RaisePropertyChanged(nameof(FocusPointX));
            }
        }
        private double _focusPointY;
        public double FocusPointY
        {
            get { return _focusPointY; }
            set
            {
                _focusPointY = value;
                RaisePropertyChanged(nameof(FocusPointY));
            }
        }

        public void UpdateTemplatePreviewSource()
        {
            RaisePropertyChanged(() => TemplateChannelPreviewSource);
        }

        /// <summary>
        /// Builds a path under the assembly folder's Resources directory: a Classic channel gets
        /// Resources\DefaultIcons\Classic.png, a Template channel
        /// Resources\DefaultIcons\Template.png, and any other type Resources\default.png.
        /// </summary>
        private string GetImagePath()
        {
            var imageFolderPath = $@"{PathHelper.GetAssemblyLocation()}\Resources\";

            switch (Type)
            {
                case ChannelTypes.Classic:
                    return $@"{imageFolderPath}DefaultIcons\{nameof(ChannelTypes.Classic)}.png";
                case ChannelTypes.Template:
                    return $@"{imageFolderPath}DefaultIcons\{nameof(ChannelTypes.Template)}.png";
                default:
                    return $@"{imageFolderPath}default.png";
            }
        }
    }
}
