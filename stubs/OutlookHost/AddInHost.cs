// Stand-in for Outlook's and the VSTO runtime's part in running the add-in: it starts the Outlook stand-in
// (stubs/Interop), provides the VSTO Factory (task panes holding the add-in's control), creates ThisAddIn
// through its (Factory, IServiceProvider) constructor as the runtime does, runs Initialize and start-up, loads
// the ribbon XML the add-in gives for the mail window and the explorer and calls its callbacks as Office does
// (the explorer's while the user writes an inline reply there), gives each mail
// window a Word document stand-in, and on quit closes Outlook's windows and runs the add-in's shutdown.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lannolia.OutlookDesktopAddIn;
using Lannolia.OutlookDesktopAddIn.Services.Implementations.Loggers;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace Lannolia.Stubs.OutlookHost
{
    public sealed class AddInHost : IDisposable
    {
        private const string MailComposeRibbonId = "Microsoft.Outlook.Mail.Compose";
        private const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";
        private readonly LannoliaServer.LannoliaServer _server;
        private readonly IRibbonExtensibility _ribbon;
        private readonly XElement _button;
        private readonly XElement _explorerButton;
        private int _documentCount;
        private long _logPosition;

        private AddInHost(string serverUrl)
        {
            if (serverUrl == null)
            {
                _server = new LannoliaServer.LannoliaServer();
                _server.Start();
                serverUrl = _server.Url;
            }

            ServerUrl = serverUrl;
            OutlookDesktopAddIn.Properties.Settings.Default.ServerUrl = serverUrl;

            // The add-in's log file gets the lines of this run from here on.
            var logFile = new FileLoggerService("Logs", typeof(ThisAddIn)).LogFilePath;
            _logPosition = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

            Outlook = new ApplicationClass();
            Outlook.AddComAddIn(typeof(ThisAddIn).Assembly.GetName().Name);
            Outlook.WordDocumentFactory = mail => NewDocument();
            Factory = new HostFactory();
            AddIn = (ThisAddIn)Activator.CreateInstance(typeof(ThisAddIn), AddInTypes.Expose(Factory), new HostItems(Outlook));
            AddIn.Initialize();
            AddIn.FinishInitialization();

            _ribbon = AddIn.CreateRibbonExtensibilityObject();
            _button = LoadRibbon(MailComposeRibbonId);
            _explorerButton = LoadRibbon(ExplorerRibbonId);
        }

        public string ServerUrl { get; }

        public ApplicationClass Outlook { get; }

        public HostFactory Factory { get; }

        public ThisAddIn AddIn { get; }

        public HostRibbonUI RibbonUI { get; } = new HostRibbonUI();

        /// <summary>Starts the server replacement (unless given an address), Outlook and the add-in.</summary>
        public static AddInHost Start(string serverUrl = null) => new AddInHost(serverUrl);

        /// <summary>The user opens a new mail window.</summary>
        public InspectorStandIn NewMailWindow() => Outlook.CreateMailWindow(NewDocument());

        /// <summary>The user starts an inline reply in the reading pane.</summary>
        public MailItem NewInlineResponse() => Outlook.CreateInlineResponse(NewDocument());

        public InspectorStandIn ActiveWindow => Outlook.ActiveInspector() as InspectorStandIn;

        public MailItem ActiveMail => (MailItem)(ActiveWindow?.CurrentItem ?? ((ExplorerStandIn)Outlook.ActiveExplorer()).ActiveInlineResponse);

        public WordDocument DocumentOf(object wordEditor) => (WordDocument)AddInTypes.Unwrap(wordEditor);

        public WordDocument ActiveDocument =>
            DocumentOf(ActiveWindow?.WordEditor ?? ((ExplorerStandIn)Outlook.ActiveExplorer()).ActiveInlineResponseWordEditor);

        /// <summary>The ribbon the user sees: the active mail window's, else the active explorer's; null when the add-in gave it no button.</summary>
        public string Ribbon => ActiveWindow != null ? MailComposeRibbonId : _explorerButton != null ? ExplorerRibbonId : null;

        public string ButtonLabel => (string)CallButton("getLabel");

        public bool ButtonEnabled => (bool)CallButton("getEnabled");

        /// <summary>The user presses the Lannolia button on the ribbon they see.</summary>
        public void PressButton() => CallButton("onAction");

        /// <summary>The lines the add-in's log got since the last call.</summary>
        public string[] NewLogLines()
        {
            string path;
            try
            {
                path = ViewModelLocator.LoggerService.LogFilePath;
            }
            catch (Exception)
            {
                return new string[0];
            }

            if (path == null || !File.Exists(path))
            {
                return new string[0];
            }

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (stream.Length < _logPosition)
                {
                    _logPosition = 0;
                }

                stream.Seek(_logPosition, SeekOrigin.Begin);
                var text = new StreamReader(stream).ReadToEnd();
                _logPosition = stream.Length;
                return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>Outlook closes: its windows close, then the add-in shuts down.</summary>
        public void Quit()
        {
            Outlook.Quit();
            AddIn.OnShutdown();
        }

        public void Dispose()
        {
            _server?.Dispose();
        }

        private object NewDocument() => AddInTypes.Expose(new WordDocument("Document" + ++_documentCount));

        // Office asks the add-in for each ribbon's XML and calls its onLoad; the add-in may give no XML.
        private XElement LoadRibbon(string ribbonId)
        {
            var xml = _ribbon.GetCustomUI(ribbonId);
            if (xml == null)
            {
                return null;
            }

            var ribbonXml = XDocument.Parse(xml);
            Call((string)ribbonXml.Root.Attribute("onLoad"), RibbonUI);
            return ribbonXml.Descendants().First(e => e.Name.LocalName == "button");
        }

        private object CallButton(string callback)
        {
            var button = ActiveWindow != null ? _button : _explorerButton ?? throw new InvalidOperationException("the explorer's ribbon has no Lannolia button");
            return Call((string)button.Attribute(callback), new HostRibbonControl((string)button.Attribute("id"), (object)ActiveWindow ?? Outlook.ActiveExplorer()));
        }

        // Office calls ribbon callbacks by the names in the XML.
        private object Call(string callback, object argument) =>
            _ribbon.GetType().GetMethod(callback).Invoke(_ribbon, new[] { argument });

        /// <summary>What the VSTO runtime gives the add-in: its host item, Outlook's Application.</summary>
        private sealed class HostItems : IServiceProvider
        {
            private readonly Application _application;

            public HostItems(Application application)
            {
                _application = application;
            }

            public object GetService(Type serviceType) => serviceType == typeof(Application) ? _application : null;
        }
    }

    /// <summary>Office's ribbon object for the add-in: the add-in asks it to query a control again.</summary>
    public sealed class HostRibbonUI : IRibbonUI
    {
        public int Invalidations { get; private set; }

        public void Invalidate() => Invalidations++;

        public void InvalidateControl(string ControlID) => Invalidations++;
    }

    public sealed class HostRibbonControl : IRibbonControl
    {
        public HostRibbonControl(string id, object context)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; }

        public object Context { get; }
    }
}
