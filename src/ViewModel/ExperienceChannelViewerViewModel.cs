/*
 * View model for a browser-hosted channel viewer. It holds the page address, the connection values
 * and a localized label, and passes its services straight to the LannoliaJsEventHandler base,
 * which supplies Set and IsSpinnerVisible.
 */
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class ExperienceChannelViewerViewModel : LannoliaJsEventHandler, IExperienceChannelViewerViewModel
    {
        #region Private Fields
        private string _addPageText;
        private Uri _browserSource;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Set raises a change notification only when the new Uri differs from the stored one.
        /// </summary>
        public Uri BrowserSource { get => _browserSource; set => Set(ref _browserSource, value); }

        /// <summary>
        /// The getter always returns Resources.AddPage, whatever the setter last stored.
        /// </summary>
        public string AddPageText { get => Resources.AddPage; set => Set(ref _addPageText, value); }
        public string OrganizationUrl { get; set; }
        public string LogOutUrl { get; set; }
        public string Token { get; set; }
        public string ApiKey { get; set; }
        #endregion Public Properties

        #region Constructors

        public ExperienceChannelViewerViewModel(ILannoliaApiLogicService lannoliaApiLogicService,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory, ILoggerService loggerService,IBrowserService browserService,
            ITelemetryService telemetryService) : 
            base(lannoliaApiLogicService, channelNodeItemViewModelFactory, loggerService, browserService, telemetryService)
        {
            // The viewer starts with the spinner showing; nothing in this class clears it.
            IsSpinnerVisible = true;
        }
        #endregion Constructors
    }
}
