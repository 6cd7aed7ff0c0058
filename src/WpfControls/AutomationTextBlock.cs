/*
 * TextBlock whose UI Automation peer always reports itself as a control element, so automation
 * clients browsing the control view include this text instead of skipping it.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public class AutomationTextBlock : TextBlock
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomTextBlockAutomationPeer(this);
        }

        private class CustomTextBlockAutomationPeer : TextBlockAutomationPeer
        {
            public CustomTextBlockAutomationPeer(TextBlock textBlock)
                : base(textBlock)
            {
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }
        }
    }
}
