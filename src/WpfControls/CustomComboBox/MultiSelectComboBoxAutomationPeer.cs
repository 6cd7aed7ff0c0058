/*
 * UI Automation peer of MultiSelectComboBox: reports it as a combo box named after the control.
 */
using System.Windows.Automation.Peers;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox
{
    public class MultiSelectComboBoxAutomationPeer : FrameworkElementAutomationPeer
    {
        public MultiSelectComboBoxAutomationPeer(MultiSelectComboBox owner) : base(owner)
        {
        }

        protected override string GetClassNameCore() => nameof(MultiSelectComboBox);

        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ComboBox;
    }
}
