/*
 * Asks a user who declined the privacy policy whether to log out. PrivacyPolicyViewModel creates
 * it with itself as DataContext and closes it from its LogOutCommand and CancelCommand.
 */
using System.Windows;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class PrivacyLogOutPopup : Window
    {
        public PrivacyLogOutPopup()
        {
            InitializeComponent();
        }
    }
}
