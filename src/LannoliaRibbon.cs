using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lannolia.OutlookDesktopAddIn
{
    /// <summary>
    /// The Lannolia button on the mail window's ribbon (LannoliaRibbon.xml) and on the message tab of the
    /// explorer's inline reply (LannoliaExplorerRibbon.xml). Office creates one instance
    /// through ThisAddIn.CreateRibbonExtensibilityObject and calls the callbacks named in the XML on it;
    /// the instances each window's scope resolves only ask Office to query the button again.
    /// </summary>
    [ComVisible(true)]
    public class LannoliaRibbon : Office.IRibbonExtensibility, ILannoliaRibbon
    {
        private const string MailComposeRibbonId = "Microsoft.Outlook.Mail.Compose";
        private const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";
        private const string LannoliaButtonId = "LannoliaButton";
        private static Office.IRibbonUI _ribbon;

        public string GetCustomUI(string ribbonID)
        {
            return ribbonID == MailComposeRibbonId ? GetResourceText("Lannolia.OutlookDesktopAddIn.LannoliaRibbon.xml")
                : ribbonID == ExplorerRibbonId ? GetResourceText("Lannolia.OutlookDesktopAddIn.LannoliaExplorerRibbon.xml") : null;
        }

        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            _ribbon = ribbonUI;
        }

        public string GetLabel(Office.IRibbonControl control)
        {
            return Properties.Resources.RibbonTitle;
        }

        public System.Drawing.Bitmap GetImage(Office.IRibbonControl control)
        {
            return Properties.Resources.lannoliaIcon;
        }

        /// <summary>The button is off while the window's Lannolia pane is showing.</summary>
        public bool GetEnabled(Office.IRibbonControl control)
        {
            var wrapper = Globals.ThisAddIn.InspectorWrappers.Values
                .LastOrDefault(w => w.Inspector != null && w.Inspector == control.Context as Outlook.Inspector);
            var pane = Globals.ThisAddIn.CustomTaskPanes
                .FirstOrDefault(p => wrapper != null && p.Control == wrapper.LannoliaTaskPaneControl);
            return pane == null || !pane.Visible;
        }

        public void OnLannoliaButtonClick(Office.IRibbonControl control)
        {
            try
            {
                ViewModelLocator.PerformanceCounterService.RestartEvent(Consts.PluginInitializationEvent);
                var wrapper = Globals.ThisAddIn.GetOrCreateCurrentWrapper();
                if (wrapper == null)
                {
                    return;
                }

                if (ViewModelLocator.LannoliaApiLogicService.IsLoggedIn)
                {
                    ViewModelLocator.NavigationService.OpenMainView(wrapper.Id, wrapper.IsInlineResponse);
                }
                else
                {
                    ViewModelLocator.NavigationService.OpenLandingView();
                }
            }
            catch (Exception exception)
            {
                // Office drops exceptions thrown by ribbon callbacks.
                ViewModelLocator.LoggerService.Log("Could not open the Lannolia pane", exception, LogLevel.Error);
            }
        }

        public void EnableLannoliaButton()
        {
            _ribbon?.InvalidateControl(LannoliaButtonId);
        }

        public void DisableLannoliaButton()
        {
            _ribbon?.InvalidateControl(LannoliaButtonId);
        }

        /// <summary>Logs how long the pane was open since the button was pressed.</summary>
        public void LogPluginOpenEvent()
        {
            var performanceCounterService = ViewModelLocator.PerformanceCounterService;
            if (performanceCounterService.IsEventDefined(Consts.PluginInitializationEvent))
            {
                performanceCounterService.StopAndLogEvent(Consts.PluginInitializationEvent);
            }
        }

        private static string GetResourceText(string resourceName)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
