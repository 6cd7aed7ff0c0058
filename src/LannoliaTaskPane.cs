using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using CommonServiceLocator;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.Views;

namespace Lannolia.OutlookDesktopAddIn
{
    /// <summary>
    /// The Windows Forms control inside a Lannolia task pane: it hosts the WPF views (landing,
    /// organisation, main) in an ElementHost, which stays hidden until a view has been opened in it.
    /// </summary>
    public class LannoliaTaskPane : UserControl
    {
        private readonly ElementHost _elementHost;

        public LannoliaTaskPane()
        {
            _elementHost = new ElementHost { Dock = DockStyle.Fill, Visible = false };
            Controls.Add(_elementHost);
        }

        public void OpenLandingPage()
        {
            _elementHost.Child = new LandingView();
        }

        public void OpenOrganizationView()
        {
            _elementHost.Child = new OrganizationView(ServiceLocator.Current.GetInstance<OrganizationViewModel>());
            ShowElementHost();
        }

        public void OpenMainView(Guid scopeId, bool isInlineMode)
        {
            ViewModelLocator.LoggerService.Log($"Opening main view for {scopeId}, inline: {isInlineMode}", LogLevel.Info);
            var viewModel = ViewModelLocator.Resolve<MainViewModel>(scopeId);
            if (!(_elementHost.Child is MainView mainView) || mainView.ViewModel != viewModel)
            {
                _elementHost.Child = new MainView((int)LannoliaTab.Channels, viewModel);
            }
        }

        public void ShowElementHost()
        {
            _elementHost.Visible = true;
        }

        /// <summary>Unloads the view shown (the main view then cleans up its view model).</summary>
        public void CleanUp()
        {
            _elementHost.Child = null;
        }

        public void ClearSelectionForChannelsAndCollections()
        {
            (_elementHost.Child as MainView)?.ResetSelection();
        }
    }
}
