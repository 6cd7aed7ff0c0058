// Stand-in for WPF's PresentationFramework for Mono runs only: just the types that classes of the add-in need in order to load; nothing renders.

namespace System.Windows
{
	public class FrameworkElement : UIElement
	{
	}

	public class Window : Controls.ContentControl
	{
	}

	public enum MessageBoxResult
	{
		None = 0,
		OK = 1
	}

	public static class MessageBox
	{
		public static MessageBoxResult Show(string messageBoxText, string caption) => throw new NotSupportedException("No WPF under Mono: " + caption);
	}
}

namespace System.Windows.Controls
{
	public class Control : FrameworkElement
	{
	}

	public class ContentControl : Control
	{
	}

	public abstract class Panel : FrameworkElement
	{
	}

	public class Grid : Panel
	{
	}
}

namespace System.Windows.Data
{
	public interface IMultiValueConverter
	{
		object Convert(object[] values, Type targetType, object parameter, Globalization.CultureInfo culture);

		object[] ConvertBack(object value, Type[] targetTypes, object parameter, Globalization.CultureInfo culture);
	}
}

namespace System.Windows.Controls.Primitives
{
	public class Popup : FrameworkElement
	{
	}
}

namespace System.Windows.Interop
{
	public abstract class HwndHost : FrameworkElement
	{
	}
}
