/*
 * Shows a WPF view inside the add-in task pane. The first call in the process runs the open action
 * and ShowElementHost only after a 1-second delay. It starts that delay on a background task and
 * then returns to the MVVM Light UI dispatcher. Later calls run both steps at once on the calling
 * thread.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Color = System.Drawing.Color;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public static class WpfElementHostHelper
    {
        /// <summary>
        /// Static, so the delayed path happens once per process, across all task panes.
        /// </summary>
        private static bool isElementHostHasBeenShown;
        public static void OpenElementHostView(LannoliaTaskPane lannoliaTaskPane, Action openViewAction)
        {
            // A null pane is logged and ignored, and the action is not run.
            if (lannoliaTaskPane == null)
            {
                ViewModelLocator.LoggerService.Log("LannoliaTaskPane is null. Cancelling open action.", Infrastructure.Enums.LogLevel.Info);
                return;
            }

            if (!isElementHostHasBeenShown)
            {
                // On the first call the pane is invalidated and left a second before the view
                // opens, and the caller returns before the view appears.
                System.Threading.Tasks.Task.Factory.StartNew(() => {
                    lannoliaTaskPane.Invalidate();
                    System.Threading.Thread.Sleep(Consts.Second);
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Invoke(() => {
                        openViewAction.Invoke();
                        lannoliaTaskPane.ShowElementHost();
                    });
                });

                // Set right after scheduling, not after the view opens, so a second call within
                // that second runs immediately and can show the view before the delayed first call
                // does.
                isElementHostHasBeenShown = true;
            }
            else
            {
                openViewAction.Invoke();
                lannoliaTaskPane.ShowElementHost();
            }
        }
    }
}
