/*
 * Code-behind for a landing user control that loads its XAML and then writes an info-level log
 * entry naming its own type.
 */
using System.Windows.Controls;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Views
{
    public partial class LandingView : UserControl
    {
        public LandingView()
        {
            InitializeComponent();
            ViewModelLocator.LoggerService.Log($"Initializing {GetType().Name}", LogLevel.Info);
        }
    }
}
