// Stand-in for WPF's PresentationCore for Mono runs only: just the types that classes of the add-in need in order to load; nothing renders.

namespace System.Windows
{
	public class RoutedEventArgs : EventArgs
	{
	}

	public class UIElement : Media.Visual
	{
	}

	public sealed class DragEventArgs : RoutedEventArgs
	{
	}
}

namespace System.Windows.Media
{
	public abstract class Visual : DependencyObject
	{
	}

	public abstract class DrawingContext : Threading.DispatcherObject
	{
	}
}

namespace System.Windows.Media.Animation
{
	public abstract class Animatable : Freezable
	{
	}
}

namespace System.Windows.Input
{
	public class InputEventArgs : RoutedEventArgs
	{
	}

	public class KeyboardEventArgs : InputEventArgs
	{
	}

	public class KeyEventArgs : KeyboardEventArgs
	{
	}

	public class MouseEventArgs : InputEventArgs
	{
	}

	public class MouseButtonEventArgs : MouseEventArgs
	{
	}

	public static class CommandManager
	{
		public static void InvalidateRequerySuggested()
		{
		}
	}
}
