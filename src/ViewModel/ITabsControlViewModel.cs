/*
 * Declares the view model behind the tabbed panel: recent, channel, upload, collections and search
 * tabs, the nodes on the selected tab, selection index, error message display and initialization
 * state. DoInitialize takes a cancellation token and the OrganizationModel, and Cleanup releases
 * the panel.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
   public interface ITabsControlViewModel
   {
      bool IsUploadsTabSelected { get; set; }
      ObservableCollection<ChannelNodeItemViewModel> ChannelNodesOnSelectedTab { get; }
      RecentTabViewModel RecentTabViewModel { get; }
      ChannelTabViewModel ChannelTabViewModel { get; }
      UploadTabViewModel UploadTabViewModel { get; }
      CollectionsTabViewModel CollectionsTabViewModel { get; }
      /// <summary>
      /// Typed by the ISearchTabViewModel interface, while the other tabs are exposed as concrete
      /// view model classes.
      /// </summary>
      ISearchTabViewModel SearchTabViewModel { get; }
      int SelectedTabIndex { get; set; }
      ErrorMessage ErrorMessage { get; set; }
      bool IsErrorMessageVisible { get; set; }
      ICommand CloseErrorCommand { get; }
      bool IsInDesignMode { get; }
      bool IsInitializationFinished { get; set; }
      string ScopeId { get; set; }

      /// <summary>
      /// Returns the uploads tab initialization as a Task that can be awaited separately, under the
      /// caller's cancellation token.
      /// </summary>
      Task GetUploadsInitializeTabTask(CancellationToken token);

      event EventHandler<SelectedTabIndexChangedEventArgs> SelectedTabIndexChanged;

      Task DoInitialize(CancellationToken token, OrganizationModel organizationModel);
      void Cleanup();
      void BackToTabBeforeSearch();
      void UncheckAllNodes();
      void HandleCancelSearchNavigation();
      /// <summary>
      /// Returns a read-only view of the tabs typed by IBaseTabViewModel, so callers cannot add or
      /// remove tabs through it.
      /// </summary>
      ReadOnlyCollection<IBaseTabViewModel> GetTabsList();
      /// <summary>
      /// Takes a single boolean user permission for personal content.
      /// </summary>
      void HandlePersonalContent(bool userPermissionPersonalContent);
   }
}
