/*
 * Language entry for binding: Name and IsSelected raise PropertyChanged through
 * ObservableObject.Set, which skips unchanged values.
 */
using GalaSoft.MvvmLight;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class LannoliaLanguage : ObservableObject
    {
        private string _name;
        private bool _isSelected;

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }
        /// <summary>
        /// Code is a plain property, so changing it notifies no binding.
        /// </summary>
        public string Code { get; set; }
    }
}
