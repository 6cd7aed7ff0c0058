/*
 * Declares a view model for an embedded browser that shows an experience channel. It holds the
 * source Uri, organization and logout URLs, token, API key and channel id, plus spinner and page
 * visibility flags. It raises Close and AssetsSelectionChanged events.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
   public interface IExperienceChannelViewerViewModel
   {
      event EventHandler Close;
      event EventHandler<AssetsSelectionChangedArgs> AssetsSelectionChanged;
      Uri BrowserSource { get; set; }
      string OrganizationUrl { get; set; }
      string LogOutUrl { get; set; }
      string Token { get; set; }
      string ApiKey { get; set; }
      string ChannelId { get; set; }
      bool IsSpinnerVisible { get; set; }
      bool IsPageAssetVisible { get; set; }
      bool BrowserWasOpenedSuccessfully { get; set; }

      /// <summary>
      /// Receives events passed in from the page's JavaScript as LannoliaEvent objects.
      /// </summary>
      void HandleLannoliaJSEvent(LannoliaEvent lannoliaEvent);
      void Initialize();
   }
}
