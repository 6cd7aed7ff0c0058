namespace Lannolia.OutlookDesktopAddIn
{
    using Microsoft.Office.Core;
    using Office = Microsoft.Office.Core;
    using Outlook = Microsoft.Office.Interop.Outlook;
    
    
    /// <summary>
    ///ThisAddIn 
    ///</summary>
    /// <remarks>
    /// The part Visual Studio generates for an Outlook add-in. The VSTO runtime creates the class with the
    /// Factory and its service provider, calls Initialize (host items and controls), then FinishInitialization
    /// (Startup), asks for the ribbon object (CreateRibbonExtensibilityObject), and calls OnShutdown when Outlook closes.
    /// </remarks>
    public sealed partial class ThisAddIn
    {
        private readonly global::System.IServiceProvider _serviceProvider;

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        internal Outlook.Application Application;

        public event global::System.EventHandler Startup;

        public event global::System.EventHandler Shutdown;

        public ThisAddIn(global::Microsoft.Office.Tools.Factory factory, global::System.IServiceProvider serviceProvider)
        {
            Globals.Factory = factory;
            _serviceProvider = serviceProvider;
        }

        /// <summary>Takes the host item (Outlook's Application) and creates the task pane collection.</summary>
        public void Initialize()
        {
            this.Application = (Outlook.Application)_serviceProvider.GetService(typeof(Outlook.Application));
            Globals.ThisAddIn = this;
            global::System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeControls();
        }

        /// <summary>Runs the add-in's start-up.</summary>
        public void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        /// <summary>Runs the add-in's shutdown and releases the task panes.</summary>
        public void OnShutdown()
        {
            this.Shutdown?.Invoke(this, global::System.EventArgs.Empty);
            this.CustomTaskPanes.Dispose();
        }

        private void OnStartup()
        {
            this.Startup?.Invoke(this, global::System.EventArgs.Empty);
        }

        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static global::Microsoft.Office.Tools.Factory Factory { get; set; }
    }
}
