/*
 * Turns a WPF Binding into a string for an arbitrary object, without placing the element in any
 * visual tree.
 */
using System.Windows;
using System.Windows.Data;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public class BindingEvaluator : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                typeof(string),
                typeof(BindingEvaluator),
                new FrameworkPropertyMetadata(string.Empty));

        public BindingEvaluator(Binding binding)
        {
            ValueBinding = binding;
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Binding ValueBinding { get; set; }

        /// <summary>
        /// DataContext is set before the binding is attached so the binding's path resolves against
        /// dataItem. Each call reapplies ValueBinding, so one evaluator can be reused for many
        /// items in turn.
        /// </summary>
        public string Evaluate(object dataItem)
        {
            DataContext = dataItem;
            SetBinding(ValueProperty, ValueBinding);

            return Value;
        }
    }
}
