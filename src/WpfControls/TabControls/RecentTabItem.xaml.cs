/*
 * Code-behind for the recent-nodes tab: it swallows bring-into-view requests on the list and lifts
 * that block only while ScrollToTheTop scrolls the list to its top.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using System.Windows;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.TabControls
{
  /// <summary>
  ///   Interaction logic for RecentTabItem.xaml
  /// </summary>
  public partial class RecentTabItem : IListBoxHost
  {
    public RecentTabItem()
    {

      InitializeComponent();
    }

    private void ListBoxItemOnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
      // Marking the request handled stops it from bubbling further.
      e.Handled = true;
    }

    #region Scroll
    public void ScrollToTheTop()
    {
      RecentNodesList.RequestBringIntoView -= ListBoxItemOnRequestBringIntoView;
      RecentNodesList.ScrollToTop();
      RecentNodesList.RequestBringIntoView += ListBoxItemOnRequestBringIntoView;
    }
    #endregion Scroll
  }
}
