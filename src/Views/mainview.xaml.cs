/*
 * Code-behind for the add-in's main panel. It takes a MainViewModel as DataContext and wires the
 * view to several sources: view-model events, messenger messages, network connectivity events from
 * the API service, and a selection-tracking service. It turns those into UI changes such as
 * opening settings popups, showing or hiding the offline overlay, and animating the insert button
 * in or out. Selection notifications are serialized by a one-slot semaphore and run on the UI
 * dispatcher, so each open or close animation finishes before the next notification is judged.
 * Search typing and clicks go through one DebounceDispatcher, and unloading calls CleanUp to
 * detach the view-model handlers.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Web.WebView2.Wpf;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.WpfControls;
using Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox;
using Lannolia.OutlookDesktopAddIn.WpfControls.TabControls;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using GalaSoft.MvvmLight.Views;
using SelectionChangedEventArgs = Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments.SelectionChangedEventArgs;

#nullable disable
namespace Lannolia.OutlookDesktopAddIn.Views
{
  public partial class MainView : UserControl
  {
    /// <summary>
    /// Reflection handle on a non-public static field of SystemParameters; null if the field is not
    /// found, in which case EnsureStandardPopupAlignment does nothing.
    /// </summary>
    private static readonly FieldInfo MenuDropAlignmentField = typeof (SystemParameters).GetField("_menuDropAlignment", BindingFlags.Static | BindingFlags.NonPublic);
    /// <summary>
    /// One instance serves both OnSearchClick and SearchTextBoxOnKeyUp, so all search input shares
    /// the same debounce timer.
    /// </summary>
    private readonly DebounceDispatcher _debounceTimer;
    /// <summary>
    /// Position of the next entry in _lines to show; StartPopupAnimation resets it to 0 whenever it
    /// reaches the list's Count.
    /// </summary>
    private int _index;
    /// <summary>
    /// Filled in ViewLoaded only when the search popup is visible; otherwise it stays null and the
    /// line animation never starts.
    /// </summary>
    private List<string> _lines;
    /// <summary>
    /// Selection count from the previous notification. Example: counts 3 then 1 leave this at 3
    /// when 1 arrives, so the open animation is not replayed when shrinking a multi-selection.
    /// </summary>
    private int _lastSelectionCount;
    /// <summary>
    /// Created with an initial count of 1, so only one SelectionChangedEventHandler body runs at a
    /// time and notifications are handled in turn.
    /// </summary>
    private System.Threading.SemaphoreSlim _selectionSemaphore;

    /// <summary>
    /// Runs once before the first MainView is used. It applies the alignment now and again whenever
    /// SystemParameters raises StaticPropertyChanged.
    /// </summary>
    static MainView()
    {
      MainView.EnsureStandardPopupAlignment();
      SystemParameters.StaticPropertyChanged += (s, e) => MainView.EnsureStandardPopupAlignment();
    }

    /// <summary>
    /// Delegates to the main constructor with the Channels tab selected and no view model.
    /// </summary>
    public MainView()
      : this((int) LannoliaTab.Channels, null)
    {
    }

    /// <summary>
    /// InitializeComponent must run first so the named elements exist. DataContext must be set
    /// before any of the following lines, because they all read through the ViewModel property.
    /// </summary>
    public MainView(int selectedTabIndex, MainViewModel viewModel)
    {
      this.InitializeComponent();
      this.DataContext = viewModel;
      this.RegisterNetworkEvents();
      this.SetSelectedTabIndex(selectedTabIndex);
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.FilterChanged += new EventHandler(this.FilterChanged);
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.PlaceholderIsVisible = false;
      this.ViewModel.AssetsInserted += new EventHandler(this.ViewModelAssetsInserted);
      this.Loaded += new RoutedEventHandler(this.ViewLoaded);
      Messenger.Default.Register<OpenNetworkSettingsPopup>(this, new Action<OpenNetworkSettingsPopup>(this.OpenNetworkPopup));
      Messenger.Default.Register<OpenLanguageSettingsPopup>(this, new Action<OpenLanguageSettingsPopup>(this.OpenLanguagesPopup));
      Messenger.Default.Register<OpenCheckForUpdatesPopup>(this, new Action<OpenCheckForUpdatesPopup>(this.OpenCheckUpdatesPopup));
      Messenger.Default.Register<OpenNoInternetConnectionView>(this, new Action<OpenNoInternetConnectionView>(this.OpenNoInternetConnection));
      Messenger.Default.Register<SetCrmColumnsWidth>(this, new Action<SetCrmColumnsWidth>(this.SetCrmColumnsWidth));
      this._selectionSemaphore = new System.Threading.SemaphoreSlim(1);
      this._debounceTimer = new DebounceDispatcher();
    }

    /// <summary>
    /// The `as` cast yields null when DataContext is not a MainViewModel.
    /// </summary>
    public MainViewModel ViewModel => this.DataContext as MainViewModel;

    public void SetSelectedTabIndex(int selectedTabIndex) => this.ViewModel.TabsControlViewModel.SelectedTabIndex = selectedTabIndex;

    /// <summary>
    /// Dispatcher.Invoke runs this synchronously on the UI thread and blocks the caller until it
    /// finishes. It clears the selection of every non-empty multi-select ListBox in every tab.
    /// Failures from Clear are swallowed, so one list cannot stop the others from being cleared or
    /// the view model from being reset.
    /// </summary>
    public void ResetSelection() => this.Dispatcher.Invoke(() =>
    {
      foreach (TabItem tabItem in this.TabControl.Items)
      {
        // ToList takes a snapshot of the matching lists before any selection is changed.
        foreach (ListBox listBox in tabItem.FindVisualChildren<ListBox>().Where<ListBox>(listBox => listBox.Items.Count > 0).ToList<ListBox>())
        {
          if (listBox.SelectionMode == SelectionMode.Multiple)
          {
            try
            {
              listBox.SelectedItems.Clear();
            }
            catch (System.Exception ex)
            {
            }
          }
        }
      }
      // Runs after the visual selections are cleared, so the view model's state is reset last.
      this.ViewModel.ResetSelection();
    });

    /// <summary>
    /// Scrolls the current tab only when it implements IListBoxHost, but always scrolls the search
    /// tab as well.
    /// </summary>
    public void ScrollToTheTop()
    {
      if (this.TabControl.SelectedItem is IListBoxHost selectedItem)
        MainView.ScrollTabItemToTop(selectedItem);
      this.ScrollSearchTabToTop();
    }

    /// <summary>
    /// Returns early when there is no logic service; in that case the selection-tracking
    /// subscription is skipped too.
    /// </summary>
    private void RegisterNetworkEvents()
    {
      if (this.ViewModel.LannoliaApiLogicService == null)
        return;
      // Removing before adding keeps exactly one subscription when this runs more than once.
      // Delegates built from the same instance and method compare equal, so the removal matches.
      this.ViewModel.LannoliaApiLogicService.ApiService.NetworkConnectivityGone -= new EventHandler(this.NetworkConnectivityGoneEventHandler);
      this.ViewModel.LannoliaApiLogicService.ApiService.NetworkConnectivityRestored -= new EventHandler(this.NetworkConnectivityRestoredEventHandler);
      this.ViewModel.LannoliaApiLogicService.ApiService.NetworkConnectivityGone += new EventHandler(this.NetworkConnectivityGoneEventHandler);
      this.ViewModel.LannoliaApiLogicService.ApiService.NetworkConnectivityRestored += new EventHandler(this.NetworkConnectivityRestoredEventHandler);
      this.RegisterTrackingServiceEvents();
    }

    /// <summary>
    /// Resolves the tracking service registered under the Id of the current wrapper. Any exception
    /// is swallowed, leaving the view working without selection-driven animations.
    /// </summary>
    private void RegisterTrackingServiceEvents()
    {
      try
      {
        ViewModelLocator.Resolve<ISelectionTrackingService>(Globals.ThisAddIn.GetOrCreateCurrentWrapper(true).Id).SelectionChanged += new EventHandler<SelectionChangedEventArgs>(this.SelectionChangedEventHandler);
      }
      catch
      {
      }
    }

    /// <summary>
    /// The handler is an async void event handler. It holds the semaphore while the work runs on
    /// the UI dispatcher. InvokeAsync&lt;Task&gt; returns an operation whose result is the lambda's
    /// Task. The first await gets that Task and the second awaits it, so the semaphore is released
    /// only after the animation delay has ended.
    /// </summary>
    private async void SelectionChangedEventHandler(
      object sender,
      SelectionChangedEventArgs selectionChangedEventArgs)
    {
      try
      {
        await this._selectionSemaphore.WaitAsync();
        await await this.Dispatcher.InvokeAsync<Task>(async () =>
        {
          // While assets are being inserted from experiences, the notification is ignored,
          // although it still takes its turn on the semaphore.
          if (this.ViewModel.IsInsertingFromExperiences)
            return;
          await this.HandleAssetSelection(selectionChangedEventArgs);
        });
      }
      finally
      {
        this._selectionSemaphore.Release();
      }
    }

    /// <summary>
    /// Decides which animation to play from the new count and _lastSelectionCount. Examples: 0→1 or
    /// 1→1 opens the button, 1→0 closes it, and 2→1 does neither. &amp;&amp; binds tighter than ||,
    /// so the close branch runs for count 0 outside plugin opening, or for plugin opening while the
    /// button is visible.
    /// </summary>
    private async Task HandleAssetSelection(SelectionChangedEventArgs selectionChangedEventArgs)
    {
      if (selectionChangedEventArgs.SelectionCount == 1 && this._lastSelectionCount < 2)
      {
        if (this.Resources["OpenAnimation"] is Storyboard resource)
        {
          // The storyboard is a shared resource, so the old handler is removed before it is added
          // again. This keeps one Completed handler no matter how often the branch runs.
          resource.Completed -= new EventHandler(this.OpenAnimationCompleted);
          resource.Completed += new EventHandler(this.OpenAnimationCompleted);
          resource.Begin();
          // Waits about the animation's length while the semaphore is still held, so a following
          // notification sees the finished state.
          await Task.Delay(300);
        }
      }
      else if (selectionChangedEventArgs.SelectionCount == 0 && !selectionChangedEventArgs.IsPluginOpening || selectionChangedEventArgs.IsPluginOpening && this.InsertButton.Visibility == Visibility.Visible)
      {
        if (this.Resources["CloseAnimation"] is Storyboard resource)
        {
          resource.Completed -= new EventHandler(this.CloseAnimationCompleted);
          resource.Completed += new EventHandler(this.CloseAnimationCompleted);
          resource.Begin();
          await Task.Delay(300);
        }
      }
      // Recorded in every branch, including when no animation played.
      this._lastSelectionCount = selectionChangedEventArgs.SelectionCount;
    }

    /// <summary>
    /// The button is collapsed only after the close storyboard completes, so the animation stays
    /// visible until it finishes.
    /// </summary>
    private void CloseAnimationCompleted(object sender, EventArgs e) => this.InsertButton.Visibility = Visibility.Collapsed;

    private void OpenAnimationCompleted(object sender, EventArgs e) => this.InsertButton.Visibility = Visibility.Visible;

    /// <summary>
    /// Runs synchronously on the UI dispatcher. A null failed-upload list returns early, which also
    /// skips clearing failed channel nodes and the error message.
    /// </summary>
    private void NetworkConnectivityRestoredEventHandler(object sender, EventArgs e) => DispatcherHelper.UIDispatcher.Invoke(() =>
    {
      this.ViewModel.NoInternetConnectionViewModel.IsNetworkGone = false;
      this.NoInternetConnectionView.Visibility = Visibility.Collapsed;
      this.CrmCheckbox.IsEnabled = true;
      this.ViewModel.TabsControlViewModel.UploadTabViewModel.IsSpinnerVisible = false;
      List<string> assetsInterruptedByInternetConnection = this.ViewModel.TabsControlViewModel.UploadTabViewModel.AssetFailedByInternetConnection;
      if (assetsInterruptedByInternetConnection == null)
        return;
      // The nested call starts the async lambda, and Invoke returns at its first await. The lines
      // after this block therefore run before the retried uploads finish. The failed list is
      // replaced with an empty one only after UploadFiles completes.
      DispatcherHelper.UIDispatcher.Invoke(async () =>
      {
        await this.ViewModel.TabsControlViewModel.UploadTabViewModel.UploadFiles(assetsInterruptedByInternetConnection.ToArray());
        this.ViewModel.TabsControlViewModel.UploadTabViewModel.AssetFailedByInternetConnection = new List<string>();
      });
      this.ViewModel.TabsControlViewModel.UploadTabViewModel.ClearFailedChannelNodes();
      this.ViewModel.TabsControlViewModel.UploadTabViewModel.ErrorMessage = null;
    });

    /// <summary>
    /// Mirrors the restored handler: it shows the offline overlay and disables the CRM checkbox
    /// until connectivity returns.
    /// </summary>
    private void NetworkConnectivityGoneEventHandler(object sender, EventArgs e) => DispatcherHelper.UIDispatcher.Invoke(() =>
    {
      this.ViewModel.NoInternetConnectionViewModel.IsNetworkGone = true;
      this.NoInternetConnectionView.Visibility = Visibility.Visible;
      this.CrmCheckbox.IsEnabled = false;
    });

    /// <summary>
    /// CheckBeginInvokeOnUI runs the action at once on the UI thread and otherwise queues it to the
    /// UI dispatcher.
    /// </summary>
    private void OpenNoInternetConnection(OpenNoInternetConnectionView arg) => DispatcherHelper.CheckBeginInvokeOnUI(() =>
    {
      this.NoInternetConnectionView.DataContext = this.ViewModel.NoInternetConnectionViewModel;
      this.NoInternetConnectionView.Visibility = Visibility.Visible;
    });

    private void OpenNetworkPopup(OpenNetworkSettingsPopup arg)
    {
      DispatcherHelper.CheckBeginInvokeOnUI(() =>
      {
        this.ProxyPopup.DataContext = this.ViewModel.NetworkSettingsViewModel;
        // Visibility is only set when it differs, so an already open popup is left untouched apart
        // from its backdrop grid.
        if (this.ProxyPopup.Visibility != Visibility.Visible)
          this.ProxyPopup.Visibility = Visibility.Visible;
        this.NetworkSettingsPopupGrid.Visibility = Visibility.Visible;
      });
    }

    private void OpenLanguagesPopup(OpenLanguageSettingsPopup arg)
    {
      DispatcherHelper.CheckBeginInvokeOnUI(() =>
      {
        this.LanguageSettingsPopup.DataContext = this.ViewModel.LanguageSettingsViewModel;
        this.LanguageSettingsPopup.Visibility = Visibility.Visible;
        this.LanguageSettingsPopupGrid.Visibility = Visibility.Visible;
        // Focus is requested after the popup becomes visible, which it needs to accept focus; the
        // language combobox gets focus last.
        this.LanguageSettingsPopup.Focus();
        this.LanguageSettingsPopup.LanguagesCombobox.Focus();
      });
    }

    /// <summary>
    /// DataContext is assigned on the calling thread, and CheckForUpdates starts right away. When
    /// called off the UI thread, the update check can begin before the popup is shown.
    /// </summary>
    private void OpenCheckUpdatesPopup(OpenCheckForUpdatesPopup arg)
    {
      ICheckForUpdatesViewModel updatesViewModel = this.ViewModel.CheckForUpdatesViewModel;
      this.CheckForUpdatesPopup.DataContext = updatesViewModel;
      DispatcherHelper.CheckBeginInvokeOnUI(() =>
      {
        if (this.CheckForUpdatesPopup.Visibility == Visibility.Collapsed)
          this.CheckForUpdatesPopup.Visibility = Visibility.Visible;
        this.CheckForUpdatesPopupGrid.Visibility = Visibility.Visible;
      });
      updatesViewModel.CheckForUpdates();
    }

    /// <summary>
    /// `is true` matches only a boxed true, so any other new value collapses the backdrop grid.
    /// This keeps the grid in step when the popup hides itself.
    /// </summary>
    private void ProxyPopupVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e) => this.NetworkSettingsPopupGrid.Visibility = e.NewValue is true ? Visibility.Visible : Visibility.Collapsed;

    private void CheckForUpdatesPopupVisibilityChanged(
      object sender,
      DependencyPropertyChangedEventArgs e)
    {
      this.CheckForUpdatesPopupGrid.Visibility = e.NewValue is true ? Visibility.Visible : Visibility.Collapsed;
    }

    private void LanguageSettingsPopupVisibilityChanged(
      object sender,
      DependencyPropertyChangedEventArgs e)
    {
      this.LanguageSettingsPopupGrid.Visibility = e.NewValue is true ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Awaits view-model initialization before deciding on the search popup. It then polls every
    /// 100 ms until layout gives the control a width, and pushes that width to the channel and
    /// upload tabs.
    /// </summary>
    private async void ViewLoaded(object sender, RoutedEventArgs e)
    {
      await this.ViewModel.Initialize(this.ViewModel.TokenSource.Token);
      this.ViewModel.HandleSearchPopupDisplay();
      if (this.ViewModel.TabsControlViewModel.SearchTabViewModel.SearchPopupIsVisible)
      {
        this._lines = new List<string>()
        {
          Properties.Resources.SearchPopupAnimationLine1,
          Properties.Resources.SearchPopupAnimationLine2,
          Properties.Resources.SearchPopupAnimationLine3,
          Properties.Resources.SearchPopupAnimationLine4
        };
        this.StartPopupAnimation();
      }
      while (this.ActualWidth == 0.0)
        await Task.Delay(100);
      this.ViewModel.TabsControlViewModel.ChannelTabViewModel.TabWidth = this.ActualWidth;
      this.ViewModel.TabsControlViewModel.UploadTabViewModel.TabWidth = this.ActualWidth;
    }

    /// <summary>
    /// Shows the first line, then on each storyboard completion advances and restarts, looping
    /// forever. Example with 4 lines: it shows 0, and completions show 1, 2 and 3. After that
    /// _index equals 4, the Count, so it resets and shows 0 again.
    /// </summary>
    private void StartPopupAnimation()
    {
      this._index = 0;
      this.AnimationTextBox.Text = this._lines[this._index++];
      // Without the LineAnimation resource only the first line is shown.
      if (!(this.Resources["LineAnimation"] is Storyboard resource))
        return;
      resource.Completed += (o, args) =>
      {
        if (this._index == this._lines.Count)
          this._index = 0;
        this.AnimationTextBox.Text = this._lines[this._index++];
        resource.Begin();
      };
      resource.Begin();
    }

    /// <summary>
    /// Invoke runs the scroll synchronously on the UI thread, even when the filter change comes
    /// from another thread.
    /// </summary>
    private void FilterChanged(object sender, EventArgs e)
    {
      this.Dispatcher?.Invoke(() => this.ScrollToTheTop());
    }

    private void ViewModelAssetsInserted(object sender, EventArgs e) => this.ResetSelection();

    /// <summary>
    /// Changes the value only when MenuDropAlignment currently reports true and the field was
    /// found. It writes false process-wide, so every popup in the process uses the alignment for
    /// the setting being off.
    /// </summary>
    private static void EnsureStandardPopupAlignment()
    {
      if (!SystemParameters.MenuDropAlignment || MainView.MenuDropAlignmentField == null)
        return;
      MainView.MenuDropAlignmentField.SetValue(null, false);
    }

    /// <summary>
    /// Detaches the handlers added in the constructor from the view model, then lets the view model
    /// and the locator release their own registrations.
    /// </summary>
    private void CleanUp()
    {
      this.ViewModel.AssetsInserted -= new EventHandler(this.ViewModelAssetsInserted);
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.FilterChanged -= new EventHandler(this.FilterChanged);
      this.ViewModel.Cleanup();
      ViewModelLocator.UnregisterViewModelsFromMainView();
    }

    private void TabItemOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) => this.TabControl.Focus();

    /// <summary>
    /// SelectionChanged bubbles up from inner lists, so only events raised by the TabControl itself
    /// scroll tabs. Each added item is cast to IListBoxHost by the foreach. The upload tab width is
    /// refreshed for every selection change, bubbled ones included.
    /// </summary>
    private void TabControlOnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (e.Source is TabControl)
      {
        foreach (IListBoxHost addedItem in e.AddedItems)
          MainView.ScrollTabItemToTop(addedItem);
      }
      this.ViewModel.TabsControlViewModel.UploadTabViewModel.TabWidth = this.ActualWidth;
    }

    private void OnPluginUnloaded(object sender, RoutedEventArgs e) => this.CleanUp();

    /// <summary>
    /// Dragging anything over the grid switches to the Uploads tab and returns it to the user's
    /// files. Nothing happens if Uploads is already selected.
    /// </summary>
    private void OnGridDragEnter(object sender, DragEventArgs e)
    {
      if (this.ViewModel.TabsControlViewModel.SelectedTabIndex == (int) LannoliaTab.Uploads)
        return;
      this.ViewModel.TabsControlViewModel.SelectedTabIndex = (int) LannoliaTab.Uploads;
      this.ViewModel.TabsControlViewModel.UploadTabViewModel.ReturnToMyFiles();
    }

    private void OnDragLeaving(object sender, DragEventArgs e) => this.ViewModel.TabsControlViewModel.UploadTabViewModel.IsDraggingOver = false;

    private void OnAssetDropped(object sender, DragEventArgs e) => this.ViewModel.TabsControlViewModel.UploadTabViewModel.IsDraggingOver = false;

    /// <summary>
    /// Clears keyboard focus from inputs such as the search box. The view must be Focusable for its
    /// own Focus call to take effect.
    /// </summary>
    private void OnGridMouseDown(object sender, MouseButtonEventArgs e)
    {
      Keyboard.ClearFocus();
      this.Focusable = true;
      this.Focus();
    }

    private void OnBackClicked(object sender, RoutedEventArgs e)
    {
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.PlaceholderIsVisible = false;
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.SearchText = string.Empty;
      this.ViewModel.HandleCancelSearchNavigation();
    }

    private void OnCrmContactClicked(object sender, MouseButtonEventArgs e)
    {
      this.ViewModel.CrmViewModel.OpenPersonObjectsPopup();
      this.CrmPopup.SearchText.Focus();
    }

    private void Contact_OnMouseEnter(object sender, MouseEventArgs e) => this.ViewModel.CrmViewModel.CrmPersonsViewModel.IsEditIconVisible = true;

    private void Contact_OnMouseLeave(object sender, MouseEventArgs e) => this.ViewModel.CrmViewModel.CrmPersonsViewModel.IsEditIconVisible = false;

    /// <summary>
    /// Passes the opposite of the current IsChecked state, counting null as false.
    /// </summary>
    private async void OnCrmCheckboxToggled(object sender, MouseButtonEventArgs e) => await this.ViewModel.ToggleCrmCheckbox(!this.CrmCheckbox.IsChecked.GetValueOrDefault());

    /// <summary>
    /// The hand cursor and edit icon appear only when CRM is checked and related objects are
    /// enabled. The leave handler resets both unconditionally.
    /// </summary>
    private void OnRelatedObjectsMouseOver(object sender, MouseEventArgs e)
    {
      if (!this.ViewModel.CrmViewModel.IsCrmChecked || !this.ViewModel.CrmViewModel.RelatedObjectsEnabled)
        return;
      this.RelatedObjectsGrid.Cursor = Cursors.Hand;
      this.ViewModel.CrmViewModel.CrmRelatedObjectsViewModel.IsEditIconVisible = true;
    }

    private void OnRelatedObjectsMouseLeave(object sender, MouseEventArgs e)
    {
      this.RelatedObjectsGrid.Cursor = Cursors.Arrow;
      this.ViewModel.CrmViewModel.CrmRelatedObjectsViewModel.IsEditIconVisible = false;
    }

    /// <summary>
    /// Uses the first TabItem found in the search view's visual tree, and does nothing if it is
    /// missing or not an IListBoxHost.
    /// </summary>
    private void ScrollSearchTabToTop() => (this.SearchView.FindVisualChildren<TabItem>().FirstOrDefault<TabItem>() as IListBoxHost)?.ScrollToTheTop();

    private static void ScrollTabItemToTop(IListBoxHost tabItem) => tabItem.ScrollToTheTop();

    /// <summary>
    /// While the search tab is visible the normal TabControl is collapsed. Focus is moved into the
    /// search list so keyboard navigation starts at its first item.
    /// </summary>
    private void SearchTabIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue is true)
      {
        this.SearchTextBox.Focus();
        this.TabControl.Visibility = Visibility.Collapsed;
        this.SearchTabItem.Focus();
        this.SearchTabItem.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        this.SearchTabItem.SearchItemsList.Focus();
        this.SearchTabItem.SearchItemsList.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
      }
      else
        this.TabControl.Visibility = Visibility.Visible;
      this.ViewModel.TabsControlViewModel.ChannelTabViewModel.TabWidth = this.ActualWidth;
    }

    private void OnRelatedObjectsClicked(object sender, MouseButtonEventArgs e) => this.ViewModel.CrmViewModel.OpenRelatedObjectsPopup();

    private void SetCrmColumnsWidth(SetCrmColumnsWidth arg)
    {
      // The strings are grid length values: "*" lets the person column fill remaining space, and
      // "Auto" sizes it to its content.
      this.Dispatcher?.Invoke(() => this.ViewModel.CrmViewModel.PersonObjectsColumnWidth = arg.PersonObjectsEnabled ? "*" : "Auto");
    }

    /// <summary>
    /// Backspace means back navigation only when it does not come from a TextBox, so editing text
    /// is unaffected. The selected tab index is used as the position in GetTabsList.
    /// </summary>
    private void OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Back || e.OriginalSource is TextBox)
        return;
      this.ViewModel.TabsControlViewModel.GetTabsList()[this.ViewModel.TabsControlViewModel.SelectedTabIndex].GoBack();
    }

    private void OnSearchClick(object sender, RoutedEventArgs routedEventArgs) => this._debounceTimer.Debounce(Consts.DebounceTime, _ => this.ViewModel.TabsControlViewModel.SearchTabViewModel.SearchForAssets(), priority: DispatcherPriority.ApplicationIdle);

    /// <summary>
    /// Tab is ignored. Other keys hide the placeholder, except Back and Return, which show it only
    /// when the search text is empty. After the debounce delay, Return runs a search and any other
    /// key reloads autocomplete history.
    /// </summary>
    private void SearchTextBoxOnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Tab)
        return;
      if (e.Key != Key.Back && e.Key != Key.Return)
      {
        this.ViewModel.TabsControlViewModel.SearchTabViewModel.PlaceholderIsVisible = false;
      }
      else
      {
        if (this.ViewModel.TabsControlViewModel.SearchTabViewModel.SearchText.IsNullOrEmpty())
          this.ViewModel.TabsControlViewModel.SearchTabViewModel.PlaceholderIsVisible = true;
      }
      this._debounceTimer.Debounce(Consts.DebounceTime, async _ =>
      {
        if (e.Key == Key.Return)
          this.ViewModel.TabsControlViewModel.SearchTabViewModel.SearchForAssets();
        else
          await this.ViewModel.TabsControlViewModel.SearchTabViewModel.LoadAutocompleteHistory();
      }, priority: DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    /// Puts the search UI into query-entry mode with the history list visible before loading
    /// autocomplete history.
    /// </summary>
    private async void OnSearchIconClick(object sender, MouseButtonEventArgs e)
    {
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.IsBackButtonVisible = true;
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.PlaceholderIsVisible = true;
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.IsEnterSearchQueryVisible = true;
      this.ViewModel.TabsControlViewModel.SearchTabViewModel.HistoryIsVisible = true;
      await this.ViewModel.TabsControlViewModel.SearchTabViewModel.LoadAutocompleteHistory();
    }

    /// <summary>
    /// Tab is ignored, and Return also marks the search tab as active. Every other key, Back
    /// included, ends by reloading autocomplete history. Back alone leaves the placeholder state as
    /// it was.
    /// </summary>
    private async void SearchButtonOnKeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Tab:
          return;
        case Key.Return:
          this.ViewModel.TabsControlViewModel.SearchTabViewModel.IsBackButtonVisible = true;
          this.ViewModel.TabsControlViewModel.SearchTabViewModel.IsEnterSearchQueryVisible = true;
          this.ViewModel.TabsControlViewModel.SearchTabViewModel.SearchTabIsActive = true;
          break;
      }
      if (e.Key != Key.Back)
        this.ViewModel.TabsControlViewModel.SearchTabViewModel.PlaceholderIsVisible = false;
      await this.ViewModel.TabsControlViewModel.SearchTabViewModel.LoadAutocompleteHistory();
    }

    private void OnSearchTextClicked(object sender, MouseButtonEventArgs e) => this.ViewModel.TabsControlViewModel.SearchTabViewModel.SearchTabIsActive = true;

    /// <summary>
    /// Resets the static toggle flags of the multi combobox and the tag list, which closes their
    /// popups when the surrounding area is clicked.
    /// </summary>
    private void CloseTypesTagsPopup(object sender, MouseButtonEventArgs e)
    {
      if (MultiComboBoxViewModel.IsButtonToggled)
        MultiComboBoxViewModel.IsButtonToggled = false;
      if (!CustomTagList.IsButtonToggled)
        return;
      CustomTagList.IsButtonToggled = false;
    }
  }
}
