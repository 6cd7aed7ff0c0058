/*
 * Sharing-theme picker of the footer. Its DataContext is the IChangeThemeViewModel; the items are
 * its ThemeViewModels. A theme the user picks is passed to SelectTheme, which marks it, remembers
 * it and applies it to the current showcase; a selection coming from the view model is not sent back.
 */
using System.Windows.Controls;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox
{
    public class ThemeSelectComboBox : ComboBox
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (SelectedItem is ThemeViewModel theme
                && DataContext is IChangeThemeViewModel viewModel
                && !ReferenceEquals(viewModel.SelectedTheme, theme))
            {
                viewModel.SelectTheme(theme.Title);
            }
        }
    }
}
