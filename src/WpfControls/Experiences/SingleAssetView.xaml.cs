/*
 * Preview window of one asset. ChannelNodeItemViewModel.OpenAsset sets the DataContext to itself
 * (with the Is*AssetVisible flag of the asset's kind) and shows the window modally. On load the
 * view model resolves the asset's links; a document is shown from its processed PDF, anything
 * else from its download link, in the AssetControl browser. Closing the window, or the view model
 * after "add item", tears the browser down and tells the view model through SingleAssetViewClose.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.Experiences
{
    public partial class SingleAssetView : Window
    {
        private bool _isClosed;

        public SingleAssetView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Closed += OnClosed;
        }

        private ChannelNodeItemViewModel ViewModel => DataContext as ChannelNodeItemViewModel;

        private static string CacheFolderPath =>
            string.IsNullOrEmpty(Properties.Settings.Default.AssetCacheFolderPath)
                ? Path.Combine(Path.GetTempPath(), "LannoliaOutlookAddIn", "Assets")
                : Properties.Settings.Default.AssetCacheFolderPath;

        public void SingleAssetViewClose()
        {
            if (_isClosed)
            {
                return;
            }

            _isClosed = true;
            ViewModel?.OnSingleAssetViewClosed();
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            try
            {
                await viewModel.GetAssetViewsLinks();
                if (!viewModel.AssetCanBePreviewed)
                {
                    return;
                }

                var link = viewModel.IsDocumentAssetVisible ? viewModel.PdfFileLink : viewModel.ChannelNode.Downloadlink;
                if (string.IsNullOrEmpty(link))
                {
                    viewModel.AssetCanBePreviewed = false;
                    return;
                }

                var environment = await CoreWebView2Environment.CreateAsync(null, CacheFolderPath);
                await AssetControl.EnsureCoreWebView2Async(environment);
                AssetControl.CoreWebView2.Settings.AreDevToolsEnabled = false;
                AssetControl.CoreWebView2.NavigationCompleted += (s, args) => viewModel.IsSpinnerVisible = false;
                AssetControl.Source = new Uri(link);
            }
            catch (Exception exception)
            {
                ViewModelLocator.LoggerService.Log(exception, LogLevel.Error);
                viewModel.AssetCanBePreviewed = false;
            }
            finally
            {
                if (!viewModel.AssetCanBePreviewed)
                {
                    viewModel.IsSpinnerVisible = false;
                }
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            AssetControl.Dispose();
            SingleAssetViewClose();
        }
    }
}
