/*
 * Maps an entity type name to a pack URI string for its icon inside the add-in assembly. The
 * folder is chosen by the type of the current CRM instance, read from the main view model resolved
 * for the current wrapper's Id.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Converters
{
    public class EntityTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields an empty BitmapImage instead of a path.
            if (value == null)
            {
                return new BitmapImage();
            }

            // The CRM type is read on every conversion, so the same entity name can give a
            // different path after the current CRM instance changes.
            var type = ViewModelLocator.Resolve<MainViewModel>(Globals.ThisAddIn.GetOrCreateCurrentWrapper(false).Id).CrmViewModel.CurrentCrmInstance.Type;

            switch (value.ToString())
            {
                case "lead":
                    return $"pack://application:,,,/Lannolia.OutlookDesktopAddIn;component/Resources/Crm/{type}/lead.png";
                case "account":
                    return $"pack://application:,,,/Lannolia.OutlookDesktopAddIn;component/Resources/Crm/{type}/account.png";
                case "contact":
                    return $"pack://application:,,,/Lannolia.OutlookDesktopAddIn;component/Resources/Crm/{type}/contact.png";
                case "opportunity":
                    return $"pack://application:,,,/Lannolia.OutlookDesktopAddIn;component/Resources/Crm/{type}/opportunity.png";
                case "none":
                    // "none" gives an empty string instead of a path.
                    return string.Empty;
                default:
                    // Any other name falls back to custom.png in the same folder; matching on
                    // value.ToString() is case-sensitive, so "Lead" lands here.
                    return $"pack://application:,,,/Lannolia.OutlookDesktopAddIn;component/Resources/Crm/{type}/custom.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
