/*
 * Exposes one login command for the landing view; running it asks the navigation service to open
 * the organization view instead of starting any sign-in here.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class LandingViewModel : ViewModelBase
    {
        private readonly IBrowserService _browserService;
        private readonly INavigationService _navigationService;

        public LandingViewModel(IBrowserService browserService, INavigationService navigationService)
        {
            _browserService = browserService;
            _navigationService = navigationService;
            // RelayCommand without a CanExecute predicate, so the command is always enabled.
            LogInCommand = new RelayCommand(Login);
        }

        public ICommand LogInCommand { get; }


        private void Login()
        {
            _navigationService.OpenOrganizationView();
        }

    }
}
