/*
 * Loads the recently used channel nodes through the API logic service and turns each into an item
 * view model with the factory, showing a spinner and timing the load meanwhile. Invalidate then
 * syncs every item's checked state with the selection tracking service. A parameterless command
 * opens a fixed help page in the browser.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
// ReSharper disable ClassCanBeSealed.Global

using GalaSoft.MvvmLight.Command;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;

using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels
{
    public class RecentTabViewModel : BaseTabViewModel
    {
        private const string RecentTabTutorialUrl = "https://help.vendor.example/hc/en-us/articles/213854805";

        private readonly IChannelNodeItemViewModelFactory _channelNodeItemViewModelFactory;
        private readonly IBrowserService _browserService;

        public RecentTabViewModel(
            ILannoliaApiLogicService lannoliaApiLogicService,
            ISelectionTrackingService selectionTrackingService,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory,
            ILoggerService loggerService,
            IPerformanceCounterService performanceCounterService,
            ITelemetryService telemetryService,
            IBrowserService browserService) : base(
            lannoliaApiLogicService,
            selectionTrackingService,
            loggerService,
            performanceCounterService,
            telemetryService)
        {
            _channelNodeItemViewModelFactory = channelNodeItemViewModelFactory;
            _browserService = browserService;

            // Created without a can-execute check, so the command is always enabled.
            OpenRecentLinkCommand = new RelayCommand(OpenRecentLinkCommandExecuted);
        }

        public ICommand OpenRecentLinkCommand { get; }

        public override async Task Initialize(CancellationToken token)
        {
            // StopAndLogEvent sits after the try block, so the event is logged only when loading
            // finishes without an exception or cancellation.
            _performanceCounterService.StartEvent("Load recent tab");
            try
            {
                IsSpinnerVisible = true;

                var nodes = await _lannoliaApiLogicService.GetRecentChannelNodes(token);

                // When the service returns null, ChannelNodes is left unchanged rather than
                // cleared.
                if (nodes != null)
                {
                    ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>(nodes.Select(x =>
                        _channelNodeItemViewModelFactory.Create(x)));
                }

                // The base initialization runs after ChannelNodes is assigned. The cancellation
                // check comes after both awaits, so a token cancelled late still throws here even
                // though the data was already applied.
                await base.Initialize(token);
                token.ThrowIfCancellationRequested();
            }
            finally
            {
                // Runs in finally so the spinner is hidden on success, failure or cancellation.
                IsSpinnerVisible = false;
            }
            _performanceCounterService.StopAndLogEvent("Load recent tab");
        }

        public override void Invalidate()
        {
            // Marks each node as checked exactly when the selection tracking service reports it
            // selected, overwriting any earlier checked state.
            foreach (var node in ChannelNodes)
            {
                node.IsChecked = _selectionTrackingService.IsSelected(node);
            }
        }

        private void OpenRecentLinkCommandExecuted()
        {
            _browserService.OpenBrowser(RecentTabTutorialUrl);
        }
    }
}
