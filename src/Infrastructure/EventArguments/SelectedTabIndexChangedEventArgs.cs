/*
 * Event arguments that keep a raw tab index and also cast it to LannoliaTab. An index with no
 * matching enum member still casts, giving an unnamed value.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments
{
    public class SelectedTabIndexChangedEventArgs : EventArgs
    {
        public SelectedTabIndexChangedEventArgs(int selectedIndex)
        {
            SelectedIndex = selectedIndex;
            SelectedTab = (LannoliaTab)selectedIndex;
        }

        public int SelectedIndex { get; }

        public LannoliaTab SelectedTab { get; }
    }
}
