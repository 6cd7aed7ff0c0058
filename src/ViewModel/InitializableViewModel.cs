/*
 * Base for view models that start busy: the constructor turns the spinner and the IsInitializing
 * flag on, and the token overload of Initialize turns both off and returns a completed task. The
 * parameterless overload passes CancellationToken.None, so an override of the token overload also
 * serves it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public abstract class InitializableViewModel : ErrorMessageViewModel
    {
        private bool _isInitializing;
        private bool _isSpinnerVisible;
        
        protected InitializableViewModel()
        {
            IsSpinnerVisible = true;
            IsInitializing = true;
        }

        public virtual bool IsSpinnerVisible
        {
            get => _isSpinnerVisible;
            set => Set(ref _isSpinnerVisible, value);
        }

        public bool IsInitializing
        {
            get => _isInitializing;
            set => Set(ref _isInitializing, value);
        }

        public Task Initialize()
        {
            return Initialize(CancellationToken.None);
        }

        public virtual Task Initialize(CancellationToken token)
        {
            IsInitializing = false;
            IsSpinnerVisible = false;
            return Task.FromResult(0);
        }
    }
}
