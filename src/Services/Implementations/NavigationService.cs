/*
 * Opens the add-in's views. The landing, main and organization views appear inside the current
 * task pane, while login is a modal window. The task-pane methods first show the pane and then
 * pass the pane's control to WpfElementHostHelper with the view switch as a callback. Login keeps
 * its open window in a field, so a second request while it is open does nothing; the field is
 * cleared when the window closes.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.Views;
using System.Windows.Threading;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    internal class NavigationService : INavigationService
    {
        /// <summary>
        /// Non-null only while the login dialog is open.
        /// </summary>
        private LoginView _loginForm;

        private Dispatcher CurrentUiDispatcher => DispatcherHelper.UIDispatcher;

        public void OpenLandingView()
        {
            Globals.ThisAddIn.ShowCurrentTaskPane();
            var control = Globals.ThisAddIn.CurrentTaskPaneControl;
            WpfElementHostHelper.OpenElementHostView(control, () => { control?.OpenLandingPage(); });
        }

        public void OpenLoginView(string organization, string salesForceUri, bool isCrmLogin = false)
        {
            if (_loginForm == null)
            {
                // ShowDialog is modal, so this Invoke returns only after the dialog closes and the
                // Closed handler has reset the field.
                CurrentUiDispatcher.Invoke(() =>
                {
                    // The view model is resolved in the scope of the current wrapper's Id.
                    var vm = ViewModelLocator.Resolve<LoginViewModel>(Globals.ThisAddIn.GetOrCreateCurrentWrapper(true).Id);
                    vm.IsCrmLogin = isCrmLogin;
                    _loginForm = new LoginView(organization, salesForceUri, vm);
                    _loginForm.Closed += (sender, args) => { _loginForm = null; };
                    _loginForm.ShowDialog();
                });
            }
        }

        public void OpenMainView(Guid scopeId, bool isInlineMode = false)
        {
            Globals.ThisAddIn.ShowCurrentTaskPane();
            var control = Globals.ThisAddIn.CurrentTaskPaneControl;
            // If the pane has no control, the callback does nothing.
            WpfElementHostHelper.OpenElementHostView(control, () => { control?.OpenMainView(scopeId, isInlineMode); });
        }

        public void OpenOrganizationView()
        {
            Globals.ThisAddIn.ShowCurrentTaskPane();
            // Unlike the other views, this one is opened directly, without WpfElementHostHelper.
            Globals.ThisAddIn.CurrentTaskPaneControl?.OpenOrganizationView();
        }
    }
}
