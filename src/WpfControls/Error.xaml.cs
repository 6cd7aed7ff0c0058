/*
 * Error banner control that exposes four dependency properties, so a containing view can bind
 * whether the message is visible, which ErrorMessage it holds, and the commands for closing it and
 * for refreshing. The class only stores these values through the dependency property system and
 * has no behavior of its own.
 */
using System.Windows;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class Error
    {
        /// <summary>
        /// Registered without metadata, so the value is false until something sets it, and no
        /// change callback runs.
        /// </summary>
        public static DependencyProperty IsErrorMessageVisibleProperty =
            DependencyProperty.Register("IsErrorMessageVisible", typeof(bool), typeof(Error));
        /// <summary>
        /// Stays null until a message is set or bound.
        /// </summary>
        public static DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(ErrorMessage), typeof(Error));
        /// <summary>
        /// Both commands default to null, so nothing runs until a binding or a caller supplies
        /// them.
        /// </summary>
        public static DependencyProperty CloseErrorCommandProperty =
            DependencyProperty.Register("CloseErrorCommand", typeof(ICommand), typeof(Error));
        public static DependencyProperty RefreshCommandProperty =
             DependencyProperty.Register("RefreshCommand", typeof(ICommand), typeof(Error));

        public Error()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings set the dependency property directly and skip this setter, so logic placed in
        /// these wrappers would not run for bound values.
        /// </summary>
        public bool IsErrorMessageVisible
        {
            get => (bool)GetValue(IsErrorMessageVisibleProperty);
            set => SetValue(IsErrorMessageVisibleProperty, value);
        }

        public ErrorMessage ErrorMessage
        {
            get => (ErrorMessage)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public ICommand CloseErrorCommand
        {
            get => (ICommand)GetValue(CloseErrorCommandProperty);
            set => SetValue(CloseErrorCommandProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }
    }
}
