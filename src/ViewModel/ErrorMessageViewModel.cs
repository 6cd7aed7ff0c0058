/*
 * Base for view models that show one dismissible error: assigning ErrorMessage also sets
 * IsErrorMessageVisible, and CloseErrorCommand clears the message, which hides it again.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public abstract class ErrorMessageViewModel : ViewModelBase
    {
        private ErrorMessage _errorMessage;

        private bool _isErrorMessageVisible;

        protected ErrorMessageViewModel()
        {
            CloseErrorCommand = new RelayCommand(
                () =>
                {
                    ErrorMessage = null;
                });
        }

        public ErrorMessage ErrorMessage
        {
            get => _errorMessage;
            set
            {
                Set(ref _errorMessage, value);

                // Visibility follows the message, so any caller hides the error by assigning null
                // and shows it by assigning any message.
                IsErrorMessageVisible = value != null;
            }
        }

        public bool IsErrorMessageVisible
        {
            get => _isErrorMessageVisible;
            set => Set(ref _isErrorMessageVisible, value);
        }

        public ICommand CloseErrorCommand { get; }
    }
}
