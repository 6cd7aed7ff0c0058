/*
 * Code-behind for the search tab. Once the control has loaded it subscribes to the view model's
 * SearchUpdated event and scrolls results back to the top on each update. Result titles are
 * rebuilt as inline runs with the matched search text in bold. Enter, Space and clicks on result
 * Grids open or toggle nodes. Selecting a suggestion reruns the search, and any mouse press in the
 * tab closes open dropdown toggles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels;
using Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox;
using Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.TabControls
{
  /// <summary>
  ///   Interaction logic for SearchTabItem.xaml
  /// </summary>
  public partial class SearchTabItem : IListBoxHost
  {
    /// <summary>
    /// Reads DataContext on every access, so it is null until a SearchTabViewModel is set; the
    /// members below that use it without a check would then throw.
    /// </summary>
    private SearchTabViewModel ViewModel => DataContext as SearchTabViewModel;

    public SearchTabItem()
    {
      InitializeComponent();
      Loaded += ViewLoaded;
    }

    #region Scroll
    public void ScrollToTheTop()
    {
      SearchItemsList.RequestBringIntoView -= ListBoxItemOnRequestBringIntoView;
      SearchItemsList.ScrollToTop();
      SearchItemsList.RequestBringIntoView += ListBoxItemOnRequestBringIntoView;
    }
    #endregion Scroll

    private void ViewLoaded(object sender, RoutedEventArgs e)
    {
      // Removing before adding keeps a single subscription, because Loaded can fire again whenever
      // the control re-enters the visual tree.
      ViewModel.SearchUpdated -= OnSearchUpdated;
      ViewModel.SearchUpdated += OnSearchUpdated;
    }

    private void OnSearchUpdated(object sender, EventArgs e)
    {
      // Invoke runs the scroll on the control's UI thread whatever thread raises SearchUpdated,
      // and it blocks that thread until the scroll finishes.
      Dispatcher?.Invoke(() => { SearchScrollViewer.ScrollToVerticalOffset(0); });
    }

    private void ListBoxItemOnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
      e.Handled = true;
    }

    #region Breadcrumbs

    private void OnKeyUp(object sender, KeyEventArgs e)
    {
      var viewModel = DataContext as SearchTabViewModel;
      switch (e.Key)
      {
        case Key.Return:
          var channelNodeId = GetNodeIdFromDataContext(sender);
          viewModel?.OpenFolderCommand.Execute(channelNodeId);
          break;
        case Key.Space:
          if (((Grid)sender).DataContext is ChannelNodeItemViewModel itemModel)
            itemModel.IsChecked = !itemModel.IsChecked;
          break;
      }
    }

    private string GetNodeIdFromDataContext(object sender)
    {
      var channelModel = ((Grid)sender).DataContext as ChannelModel;
      return channelModel != null ? channelModel.NodeId : (((Grid)sender).DataContext as ChannelNodeItemViewModel)?.ChannelNode.NodeId;
    }

    private void OnAssetClicked(object sender, MouseButtonEventArgs e)
    {
      if ((sender as Grid)?.DataContext is ChannelNodeItemViewModel asset)
      {
        // Folder and smart folder results first cancel search navigation through the current
        // window's tab view model; every matching asset then has its selection toggled.
        if (asset.ChannelNode.IsFolderOrSmartFolder)
          ViewModelLocator.GetCurrentWindowMainViewModel().TabsControlViewModel.HandleCancelSearchNavigation();

        asset.ToggleSelectedState();
      }
    }

    private void OnTextLoaded(object sender, EventArgs eventArgs)
    {
      if (!(sender is TextBlock item))
        return;

      // The "show all" entry gets only a fixed colour and no highlighting.
      if (item.Text.StartsWith("Show all results for \""))
      {
        item.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 45, 46, 131));
      }
      else
      {
        if (item.Inlines.Count > 0) //Do not repaint if already painted
        {
          // A Bold inline means this block was already processed, and rebuilding it would mark the
          // bold text a second time.
          var isPainted = item.Inlines.Any(i => i is Bold);
          if (isPainted) return;
        }
        var originalTitle = item.Text;
        originalTitle = MarkSearchText(originalTitle);
        var textToHighlight = originalTitle.GetTextToHighlight();
        // Clearing Text also removes the existing inlines, so the loop rebuilds the content from
        // scratch.
        item.Text = string.Empty;
        foreach (var keyValuePair in textToHighlight)
        {
          // Keys are cast to WordStyleType; a key that is neither Bold nor Normal adds nothing, so
          // its text is dropped.
          switch ((WordStyleType)keyValuePair.Key)
          {
            case WordStyleType.Bold:
              item.Inlines.Add(new Bold(new Run(keyValuePair.Value)));
              break;
            case WordStyleType.Normal:
              item.Inlines.Add(new Run(keyValuePair.Value));
              break;
          }
        }
      }

      // Text now returns the concatenated inline text, so the tooltip shows the plain title.
      item.ToolTip = item.Text;
      item.Opacity = 1;
    }

    private string MarkSearchText(string text)
    {
      // Empty, null or one-character queries leave the title unmarked. For SearchText "ab",
      // ReplaceText is given "ab" and the marker token, and its result goes to GetTextToHighlight.
      return ViewModel.SearchText.IsNullOrEmpty() || ViewModel.SearchText.Length == 1
        ? text
        : text.ReplaceText(ViewModel.SearchText, ";#sprtr#;");
    }
    #endregion Breadcrumbs

    private void OnResultClicked(object sender, MouseButtonEventArgs e)
    {
      HistoryItemSelected(sender);
    }

    private void HistoryItemSelected(object sender)
    {
      // Both paths run SearchForAssets; only a History suggestion first replaces the query with
      // its own SearchText. Any other sender or item reruns the current query.
      var item = (sender as Grid)?.DataContext as Suggestion;
      if (item?.SuggestionType == SuggestionType.History)
      {
        ViewModel.SearchText = item.SearchText;
        ViewModel.SearchForAssets();
        return;
      }

      ViewModel.SearchForAssets();
    }

    private void OnHistoryListKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
        HistoryItemSelected(sender);
    }

    private void SearchTabPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // The press tunnels through the whole tab and is not handled, so it closes both toggled
      // dropdowns and still reaches the clicked element.
      if (MultiComboBoxViewModel.IsButtonToggled)
        MultiComboBoxViewModel.IsButtonToggled = false;
      if (CustomTagList.IsButtonToggled)
        CustomTagList.IsButtonToggled = false;
    }
  }
}
