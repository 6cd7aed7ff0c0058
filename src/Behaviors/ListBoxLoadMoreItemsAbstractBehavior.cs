/*
 * Watches scroll changes inside a ListBox and, when its vertical offset reaches the bottom of the
 * scrollable range, runs the bound LoadMoreItemsCommand if that command can execute. Derived
 * behaviors override the Loaded and bottom-reached hooks to capture a view model or add
 * conditions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Lannolia.OutlookDesktopAddIn.Behaviors
{
    public abstract class ListBoxLoadMoreItemsAbstractBehavior : Behavior<ListBox>
    {
        internal static readonly DependencyProperty LoadMoreItemsCommandProperty = DependencyProperty.Register("LoadMoreItemsCommand", typeof(ICommand), typeof(ListBoxLoadMoreItemsAbstractBehavior), new PropertyMetadata());

        protected ScrollViewer _scrollViewer;

        public ICommand LoadMoreItemsCommand
        {
            get => (ICommand)GetValue(LoadMoreItemsCommandProperty);
            set => SetValue(LoadMoreItemsCommandProperty, value);
        }

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            // AddHandler is used because ScrollChanged is a routed event raised by the
            // ScrollViewer inside the list box template, not by ListBox itself.
            AssociatedObject.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollViewerScrollChangedEventHandler));
        }

        protected override void OnDetaching()
        {
            AssociatedObject.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollViewerScrollChangedEventHandler));
        }

        protected virtual void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes after the first Loaded, so derived setup in this hook runs once.
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }

        protected virtual void ScrollViewerScrollChangedEventHandler(object sender, ScrollChangedEventArgs e)
        {
            if (_scrollViewer == null)
            {
                // The first ScrollViewer reporting a change is cached and used for all later
                // checks.
                _scrollViewer = e.OriginalSource as ScrollViewer;
            }

            if (_scrollViewer == null)
            {
                return;
            }

            // An offset near zero counts as the top, so a list whose content does not scroll
            // (offset 0, ScrollableHeight 0) never counts as at the bottom.
            if (Math.Abs(_scrollViewer.VerticalOffset) < 0.01)
            {
                return;
            }

            // The 0.01 tolerance absorbs fractional offsets: offset 499.995 with ScrollableHeight
            // 500 counts as the bottom.
            if (Math.Abs(_scrollViewer.VerticalOffset - _scrollViewer.ScrollableHeight) < 0.01)
            {
                OnBottomOfListBoxReached();
            }
        }

        protected virtual void OnBottomOfListBoxReached()
        {
            if (LoadMoreItemsCommand.CanExecute(null))
            {
                LoadMoreItemsCommand.Execute(null);
            }
        }
    }
}
