/*
 * Connects the add-in to Outlook and keeps one MailItemInspectorWrapper per mail window or inline
 * reply in InspectorWrappers, keyed by the wrapper's Id. Start-up builds the logger, the service
 * locator and the UI culture, then subscribes to new inspectors, new explorers and their inline
 * response events, and ItemSend; a wrapper leaves the dictionary and is disposed when it raises
 * Closed. Pending showcase finalisations are resumed at start-up and after each send, and a
 * showcase that already has a timer gets no second one. Shutdown removes the Outlook handlers,
 * closes the remaining wrappers, disposes the timers and saves the settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Threading;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RegistryEditor;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Implementations.Loggers;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Microsoft.Office.Tools;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lannolia.OutlookDesktopAddIn
{
    /// <summary>
    /// The add-in's own part: start-up, shutdown, one wrapper per mail window (and one for the inline
    /// response in the reading pane, whose task pane sits on the explorer), and the current window's pane.
    /// </summary>
    public partial class ThisAddIn
    {
        /// <summary>
        /// Timers for showcases whose finalisation is pending. Each is removed when it raises
        /// FinalizationEnd, so a later resume can start a fresh one; shutdown disposes the ones
        /// left.
        /// </summary>
        private readonly List<ShowcaseFinalizationTimer> _finalizationTimers = new List<ShowcaseFinalizationTimer>();
        /// <summary>
        /// Every explorer given the inline response handlers, kept so shutdown removes those
        /// handlers from the same objects.
        /// </summary>
        private readonly List<Outlook.Explorer> _hookedExplorers = new List<Outlook.Explorer>();
        /// <summary>
        /// Created first in start-up, outside the try, so any later failure can be logged.
        /// </summary>
        private ILoggerService _loggerService;
        /// <summary>
        /// The Inspectors and Explorers collections are held in fields so the event sources stay
        /// referenced while the add-in runs and shutdown unsubscribes from the same objects; both
        /// stay null if start-up fails before reaching them.
        /// </summary>
        private Outlook.Inspectors _inspectors;
        private Outlook.Explorers _explorers;

        /// <summary>
        /// Keyed by each wrapper's Id. AddWrapper's indexer replaces an entry with the same Id and
        /// Wrapper_Closed removes it, so loops that close wrappers run over a copy.
        /// </summary>
        public Dictionary<Guid, MailItemInspectorWrapper> InspectorWrappers { get; } = new Dictionary<Guid, MailItemInspectorWrapper>();

        /// <summary>The task pane of the inline response, on the explorer; mail windows keep their own.</summary>
        public CustomTaskPane TaskPane { get; private set; }

        /// <summary>
        /// Reading this never creates a wrapper. With an inline reply current it returns the
        /// explorer pane's control, null until ShowCurrentTaskPane has made that pane; with a mail
        /// window current it returns that wrapper's control; with neither, null.
        /// </summary>
        public LannoliaTaskPane CurrentTaskPaneControl
        {
            get
            {
                var wrapper = GetOrCreateCurrentWrapper(false);
                return wrapper != null && wrapper.IsInlineResponse
                    ? TaskPane?.Control as LannoliaTaskPane
                    : wrapper?.LannoliaTaskPaneControl;
            }
        }

        public Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new LannoliaRibbon();
        }

        /// <summary>
        /// The wrapper of the active mail window, else of the inline response; when there is none and
        /// alwaysCreate is set, one is made for that window.
        /// </summary>
        public MailItemInspectorWrapper GetOrCreateCurrentWrapper(bool alwaysCreate = true)
        {
            // ActiveInspector is null when the main explorer window rather than a mail window is
            // active, and the lookup then falls back to the inline reply. Replying in the reading
            // pane finds the inline wrapper; a popped-out mail window finds the wrapper whose
            // Inspector matches. LastOrDefault takes the latest match in the dictionary's
            // enumeration order.
            var inspector = Application.ActiveInspector();
            var wrapper = inspector != null
                ? InspectorWrappers.Values.LastOrDefault(w => !w.IsInlineResponse && w.Inspector == inspector)
                : InspectorWrappers.Values.LastOrDefault(w => w.IsInlineResponse);

            // Only a mail window gets a wrapper here; inline wrappers come only from the
            // InlineResponse event, so with no inspector and no inline reply the result is null
            // whatever alwaysCreate says.
            if (wrapper == null && alwaysCreate && inspector != null)
            {
                // If GetWrapperFor yields null, AddWrapper registers nothing and returns that
                // null.
                wrapper = AddWrapper(InspectorWrapper.GetWrapperFor(inspector));
            }

            return wrapper;
        }

        public void ShowCurrentTaskPane()
        {
            // alwaysCreate defaults to true here, so a mail window without a wrapper yet, for
            // instance after its NewInspector setup failed, gets one before its pane is shown.
            var wrapper = GetOrCreateCurrentWrapper();
            if (wrapper == null)
            {
                return;
            }

            // A mail window shows its own pane through its wrapper; the shared explorer pane below
            // serves inline replies only.
            if (!wrapper.IsInlineResponse)
            {
                wrapper.ShowTaskPane();
                return;
            }

            // The inline pane is created once, on the explorer active at that moment, and reused
            // by later inline replies.
            if (TaskPane == null)
            {
                TaskPane = CustomTaskPanes.Add(new LannoliaTaskPane(), Properties.Resources.PluginTitle, Application.ActiveExplorer());
                // The mail windows' default until a mail window's pane has stored the width.
                TaskPane.Width = Properties.Settings.Default.LannoliaAddInWidth == 0
                    ? (int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width * Consts.PluginMinWidthPercentage)
                    : Properties.Settings.Default.LannoliaAddInWidth;
                // Locks the pane to its dock position so the user cannot move it.
                TaskPane.DockPositionRestrict = Office.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
            }

            TaskPane.Visible = true;
        }

        /// <summary>
        /// Hides only the inline reply pane; mail window panes are untouched, and before that pane
        /// exists nothing happens.
        /// </summary>
        public void HideTaskPane()
        {
            if (TaskPane != null)
            {
                TaskPane.Visible = false;
            }
        }

        /// <summary>
        /// The culture comes from the language service, which exists only after
        /// ViewModelLocator.Initialize, so it is read afterwards and set on the current thread, as
        /// the default for new threads, and on the resources.
        /// </summary>
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            _loggerService = new FileLoggerService("Logs", typeof(ThisAddIn));
            _loggerService.Initialize();
            _loggerService.Log("Add-in start-up", LogLevel.Info);

            // A failure at any step is logged and the rest of start-up is skipped; the exception
            // does not reach Outlook, which is why shutdown checks its fields for null.
            try
            {
                DispatcherHelper.Initialize();
                ViewModelLocator.Initialize(_loggerService, new AssemblyVersionService());

                var culture = ViewModelLocator.LanguageService.GetSelectedLanguage();
                Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Properties.Resources.Culture = culture;

                _inspectors = Application.Inspectors;
                _inspectors.NewInspector += Inspectors_NewInspector;
                ((Outlook.ApplicationEvents_11_Event)Application).ItemSend += Application_ItemSend;
                _explorers = Application.Explorers;
                _explorers.NewExplorer += HookExplorer;
                // The explorer already open at start-up raises no NewExplorer, so it is hooked
                // directly; a null ActiveExplorer is ignored by HookExplorer.
                HookExplorer(Application.ActiveExplorer());

                // Without the server the token refresh would fail and sign the user out: it is tried only when the server answers.
                var apiService = ServiceLocator.Current.GetInstance<ILannoliaApiService>();
                // RunSync blocks start-up until the connectivity check has finished, so Initialize
                // runs only after it.
                AsyncHelper.RunSync(apiService.CheckNetworkConnectivityAsync);
                apiService.Initialize();
                // Picks up finalisations still pending from earlier sends.
                ResumeShowcaseFinalizations();

                // Outlook disables add-ins it finds slow to load; the load times it keeps are cleared here.
                new AddinRegistryEditor().CleanAddinLoadTimes();
                _loggerService.Log("Add-in started", LogLevel.Info);
            }
            catch (Exception exception)
            {
                _loggerService.Log("Add-in start-up failed", exception, LogLevel.Error);
            }
        }

        /// <summary>
        /// Everything runs in one try, so a failure stops the remaining cleanup and is only logged.
        /// </summary>
        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            _loggerService.Log("Add-in shutdown", LogLevel.Info);
            try
            {
                // Null when start-up failed before hooking inspectors; the same holds for
                // _explorers below.
                if (_inspectors != null)
                {
                    _inspectors.NewInspector -= Inspectors_NewInspector;
                }

                ((Outlook.ApplicationEvents_11_Event)Application).ItemSend -= Application_ItemSend;

                if (_explorers != null)
                {
                    _explorers.NewExplorer -= HookExplorer;
                }

                foreach (var explorer in _hookedExplorers)
                {
                    explorer.InlineResponse -= Explorer_InlineResponse;
                    explorer.InlineResponseClose -= Explorer_InlineResponseClose;
                }

                // Runs over a copy: closing a wrapper can reach Wrapper_Closed through its Closed
                // event, which removes the entry, and enumerating the dictionary itself while it
                // changes would throw.
                foreach (var wrapper in InspectorWrappers.Values.ToList())
                {
                    wrapper.RaiseClose();
                }

                // A copy again, since a FinalizationEnd handler removes its timer from the list.
                _finalizationTimers.ToList().ForEach(timer => timer.Dispose());
                ViewModelLocator.Cleanup();
                // Persists any settings changed during the session.
                Properties.Settings.Default.Save();
            }
            catch (Exception exception)
            {
                _loggerService.Log("Add-in shutdown failed", exception, LogLevel.Error);
            }
        }

        /// <summary>
        /// Errors are logged here rather than allowed to escape into Outlook's event.
        /// </summary>
        private void Inspectors_NewInspector(Outlook.Inspector inspector)
        {
            try
            {
                AddWrapper(InspectorWrapper.GetWrapperFor(inspector));
            }
            catch (Exception exception)
            {
                _loggerService.Log("Could not set up the new mail window", exception, LogLevel.Error);
            }
        }

        /// <summary>
        /// cancel is never set, so the send goes ahead; FinishSending is async void, so this
        /// handler returns to Outlook as soon as it reaches its first unfinished await.
        /// </summary>
        private void Application_ItemSend(object item, ref bool cancel)
        {
            FinishSending(item);
        }

        /// <summary>The window's part of the send runs to its end, the body sync included, before the finalisations start.</summary>
        private async void FinishSending(object item)
        {
            try
            {
                // Matches the sent item by reference. A send with no matching wrapper awaits a
                // completed task and goes straight on to the finalisations.
                await (InspectorWrappers.Values.FirstOrDefault(w => w.MailItem == item)?.OnItemSend() ?? Task.CompletedTask);
                ResumeShowcaseFinalizations();
            }
            catch (Exception exception)
            {
                _loggerService.Log("Could not finish the mail being sent", exception, LogLevel.Error);
            }
        }

        /// <summary>Each explorer window, the one open at start-up and each opened later, gets the inline response handlers.</summary>
        private void HookExplorer(Outlook.Explorer explorer)
        {
            if (explorer != null)
            {
                explorer.InlineResponse += Explorer_InlineResponse;
                explorer.InlineResponseClose += Explorer_InlineResponseClose;
                _hookedExplorers.Add(explorer);
            }
        }

        /// <summary>
        /// The wrapper is made with no inspector and marked inline, so GetOrCreateCurrentWrapper
        /// finds it while no mail window is active.
        /// </summary>
        private void Explorer_InlineResponse(object item)
        {
            try
            {
                AddWrapper(InspectorWrapper.GetWrapperFor(null, isInlineResponse: true));
            }
            catch (Exception exception)
            {
                _loggerService.Log("Could not set up the inline response", exception, LogLevel.Error);
            }
        }

        private void Explorer_InlineResponseClose()
        {
            try
            {
                // Every inline wrapper is closed, over a copy since closing removes entries from
                // the dictionary.
                foreach (var wrapper in InspectorWrappers.Values.Where(w => w.IsInlineResponse).ToList())
                {
                    wrapper.RaiseClose();
                }
            }
            catch (Exception exception)
            {
                _loggerService.Log("Could not close the inline response", exception, LogLevel.Error);
            }
        }

        /// <summary>
        /// The indexer lets a wrapper whose Id is already present replace the old entry instead of
        /// throwing as Add would; null is returned as given.
        /// </summary>
        private MailItemInspectorWrapper AddWrapper(MailItemInspectorWrapper wrapper)
        {
            if (wrapper != null)
            {
                InspectorWrappers[wrapper.Id] = wrapper;
                wrapper.Closed += Wrapper_Closed;
            }

            return wrapper;
        }

        /// <summary>
        /// TryGetValue makes a second Closed for the same id do nothing. The handler is removed
        /// before Dispose so the disposed wrapper keeps no reference back to the add-in.
        /// </summary>
        private void Wrapper_Closed(Guid id)
        {
            if (InspectorWrappers.TryGetValue(id, out var wrapper))
            {
                InspectorWrappers.Remove(id);
                wrapper.Closed -= Wrapper_Closed;
                wrapper.Dispose();
            }
        }

        /// <summary>Showcases sent while their finalisation failed are kept in LannoliaData.xml and retried here.</summary>
        private void ResumeShowcaseFinalizations()
        {
            var repository = ServiceLocator.Current.GetInstance<ILannoliaDataRepository>();
            var factory = ServiceLocator.Current.GetInstance<IShowcaseFinalizationTimerFactory>();
            // The filter keeps a second timer from being added for a showcase that already has one
            // in the list, so calling this at start-up and after every send is harmless.
            foreach (var showcase in repository.GetShowcaseModels().Where(s => _finalizationTimers.All(t => t.ShowcaseId != s.Id)))
            {
                var timer = factory.Create(showcase);
                // Removes its timer first, so a later resume can start a new one for the same
                // showcase. The pending entry is deleted only when the catalog comes back with
                // IsDraft false; a null catalog or IsDraft true leaves it for the next start-up or
                // send. Exceptions are caught inside because this async handler has no caller to
                // receive them.
                timer.FinalizationEnd += async (s, showcaseId) =>
                {
                    _finalizationTimers.Remove(timer);
                    try
                    {
                        // The timer also ends when it gives up: the showcase then stays pending for the next send or start.
                        if ((await ServiceLocator.Current.GetInstance<ILannoliaApiLogicService>().GetCatalogAsync(showcaseId))?.IsDraft == false)
                        {
                            repository.RemoveShowcaseFinalizationModel(showcaseId);
                        }
                    }
                    catch (Exception exception)
                    {
                        _loggerService.Log("Could not check the finalisation of showcase " + showcaseId, exception, LogLevel.Error);
                    }
                };
                _finalizationTimers.Add(timer);
            }
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
