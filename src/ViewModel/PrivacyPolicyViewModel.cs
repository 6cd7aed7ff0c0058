/*
 * Backs a privacy-consent dialog. Agree records UserConsent.Agree and raises Close. Disagree opens
 * a modal PrivacyLogOutPopup bound to this same view model. From that popup, LogOut records
 * Disagree, closes the popup and then raises Close, while Cancel only closes the popup and leaves
 * UserConsent unchanged. The link command opens PrivacyPolicyUrl, which has to be set before the
 * command runs.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.WpfControls;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class PrivacyPolicyViewModel : ViewModelBase, IPrivacyPolicyViewModel
    {
        private readonly IBrowserService _browserService;
        /// <summary>
        /// Created only by the Disagree command; Cancel and LogOut close it, so both rely on
        /// Disagree having run first.
        /// </summary>
        private PrivacyLogOutPopup _privacyLogOutPopup;
        private string _privacyPolicyTitle;

        public PrivacyPolicyViewModel(IBrowserService browserService)
        {
            _browserService = browserService;

            OpenPrivacyPolicyLinkCommand = new RelayCommand(OpenPrivacyPolicyLinkCommandExecuted);
            DisagreeCommand = new RelayCommand(DisagreeCommandExecuted);
            AgreeCommand = new RelayCommand(AgreeCommandExecuted);
            LogOutCommand = new RelayCommand(LogOutCommandExecuted);
            CancelCommand = new RelayCommand(CancelCommandExecuted);
        }

        public event EventHandler Close;

        public ICommand OpenPrivacyPolicyLinkCommand { get; }

        public string PrivacyPolicyUrl { get; set; }

        public ICommand DisagreeCommand { get; set; }

        public ICommand AgreeCommand { get; set; }

        public ICommand LogOutCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public UserConsent UserConsent { get; set; }

        public string PrivacyPolicyTitle
        {
            get { return _privacyPolicyTitle; }
            set { Set(ref _privacyPolicyTitle, value); }
        }
        
        public string PrivacyPolicy => $"{Resources.PrivacyPolicy}.";

        public void OpenPrivacyPolicyLinkCommandExecuted()
        {
            _browserService.OpenBrowser(PrivacyPolicyUrl);
        }

        private void CancelCommandExecuted()
        {
            _privacyLogOutPopup.Close();
        }

        private void LogOutCommandExecuted()
        {
            UserConsent = UserConsent.Disagree;
            _privacyLogOutPopup.Close();
            // The popup is closed before Close is raised, so the modal dialog is gone by the time
            // listeners handle Close.
            Close?.Invoke(this, EventArgs.Empty);
        }

        private void AgreeCommandExecuted()
        {
            UserConsent = UserConsent.Agree;
            Close?.Invoke(this, EventArgs.Empty);
        }

        private void DisagreeCommandExecuted()
        {
            // The popup shares this DataContext, so its buttons bind to the LogOut and Cancel
            // commands on this instance.
            _privacyLogOutPopup = new PrivacyLogOutPopup
            {
                DataContext = this,
                Topmost = false
            };
            // ShowDialog blocks until the popup closes.
            _privacyLogOutPopup.ShowDialog();
        }
    }
}
