/*
 * Declares the contract common to tab view models. It covers a channel-node collection with empty,
 * spinner, initializing and error state, a close-error command, and selection and scope
 * properties. It also covers lifecycle operations for initialization, refresh, invalidation,
 * loading images, going back and cleanup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions
{
    public interface IBaseTabViewModel
    {
        ObservableCollection<ChannelNodeItemViewModel> ChannelNodes { get; set; }
        bool IsChannelNodesEmpty { get; set; }
        bool IsSpinnerVisible { get; set; }
        bool IsInitializing { get; set; }
        ErrorMessage ErrorMessage { get; set; }
        bool IsErrorMessageVisible { get; set; }
        ICommand CloseErrorCommand { get; }
        bool IsInDesignMode { get; }
        bool IsSelected { get; set; }
        string ScopeId { get; set; }

        void LoadImagesForChannelNodes(IList<ChannelNodeItemViewModel> channelNodes);
        void CancelLoadingChannelNodes();
        Task RefreshCurrentPath();
        void Cleanup();
        /// <summary>
        /// Initialize is overloaded: this form takes a CancellationToken, the one below takes none,
        /// and both return Task.
        /// </summary>
        Task Initialize(CancellationToken token);
        void Invalidate();
        bool IsRefreshRequired();
        Task RefreshAsync();
        Task Initialize();
        /// <summary>
        /// Declared directly here, since the interface does not extend INotifyPropertyChanged, so
        /// holders of this interface can subscribe to property changes.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
        void RegisterEventHandlers();
        void GoBack();
    }
}
