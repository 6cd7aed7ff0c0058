/*
 * Immutable event arguments giving a selection count and whether the change happened while the
 * plugin was opening.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int selectionCount, bool isPluginOpening)
        {
            SelectionCount = selectionCount;
            IsPluginOpening = isPluginOpening;
        }

        public int SelectionCount { get; }

        public bool IsPluginOpening { get; }
    }
}
