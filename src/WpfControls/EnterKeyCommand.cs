/*
 * An attached property that runs an ICommand with a null parameter when Enter is pressed on the
 * element it is set on, but only if the command can execute.
 */
using System.Windows;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public static class EnterKeyCommand
    {
        public static readonly DependencyProperty EnterKeyCommandProperty = DependencyProperty.RegisterAttached("EnterKeyCommand", typeof(ICommand), typeof(EnterKeyCommand), new PropertyMetadata((d, e) =>
                {
                    ((UIElement)d).KeyDown -= OnKeyDown;
                    // The handler is always removed first, so changing the command never
                    // subscribes twice, and a null command leaves the element detached.
                    if (e.NewValue is ICommand command) { ((UIElement)d).KeyDown += OnKeyDown; }
                }));

        private static void OnKeyDown(object sender, KeyEventArgs args)
        {
            // Key.Return has the same value as Key.Enter. The event is never marked handled, so it
            // keeps routing.
            if (args.Key != Key.Return)
            {
                return;
            }

            ICommand command = GetEnterKeyCommand((UIElement)sender);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        public static ICommand GetEnterKeyCommand(UIElement element)
        {
            return (ICommand)element.GetValue(EnterKeyCommandProperty);
        }

        public static void SetEnterKeyCommand(UIElement element, ICommand value)
        {
            element.SetValue(EnterKeyCommandProperty, value);
        }
    }
}
