// Stand-in for WPF's WindowsFormsIntegration for Mono runs only: just the types that classes of the add-in need in order to load; nothing renders.

namespace System.Windows.Forms.Integration
{
	public class ElementHost : Control
	{
	}
}
