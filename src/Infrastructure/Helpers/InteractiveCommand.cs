/*
 * Runs an ICommand when a WPF trigger fires, so a command can be attached to an element's events
 * in XAML. The Command dependency property wins when it is set. Otherwise reflection looks on the
 * associated object for a public instance ICommand property whose name matches CommandName
 * exactly. The command runs only if CanExecute accepts the trigger's parameter, and nothing
 * happens if no command resolves.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public class InteractiveCommand : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = 
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InteractiveCommand), new UIPropertyMetadata(null));
        /// <summary>
        /// A plain field rather than a dependency property, so CommandName can be set in XAML but
        /// can't be a binding target.
        /// </summary>
        private string _commandName;

        protected override void Invoke(object parameter)
        {
            if (AssociatedObject != null)
            {
                ICommand command = ResolveCommand();
                if (command != null && command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }

        private ICommand ResolveCommand()
        {
            ICommand command = null;
            if (Command != null)
            {
                return Command;
            }

            if (AssociatedObject != null)
            {
                // Every matching property is read and the last match is kept. No match returns
                // null, which Invoke treats as nothing to do.
                foreach (PropertyInfo prop in AssociatedObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (typeof(ICommand).IsAssignableFrom(prop.PropertyType)
                        && string.Equals(prop.Name, CommandName, System.StringComparison.Ordinal))
                    {
                        command = (ICommand)prop.GetValue(AssociatedObject, null);
                    }
                }
            }
            return command;
        }

        public string CommandName
        {
            get
            {
                // ReadPreamble and WritePreamble are the Freezable access checks: they require the
                // owning thread, and writes also fail on a frozen instance. WritePostscript raises
                // the change notification.
                ReadPreamble();
                return _commandName;
            }
            set
            {
                // Uses the getter, so the read check runs before the write, and setting an equal
                // value raises no change.
                if (CommandName != value)
                {
                    WritePreamble();
                    _commandName = value;
                    WritePostscript();
                }
            }
        }


        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
