/*
 * Selectable filter entry with a name, a filter type and item type, selection and last-selected
 * flags, a facet count and optional nested child items. It raises PropertyChanged by hand rather
 * than through MVVM Light. Each notifying setter fires on every assignment, even when the value
 * stays the same.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [Serializable]
    public class CheckedItem : INotifyPropertyChanged
    {
        private string _name;
        private bool _isSelected;
        private bool _isLastSelectedElement;
        private string _facetCount;

        /// <summary>
        /// Every instance gets a fresh GUID string, so two items with the same name still have
        /// distinct ids unless Id is assigned later.
        /// </summary>
        public CheckedItem()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }
        public FilterTypeEnum FilterType { get; set; }
        public ItemType ItemType { get; set; }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// Child entries for nested filters, where replacing the list raises no notification.
        /// </summary>
        public List<CheckedItem> Items { get; set; }
        public bool IsLastSelectedElement
        {
            get
            {
                return _isLastSelectedElement;
            }
            set
            {
                _isLastSelectedElement = value;
                NotifyPropertyChanged("IsLastSelectedElement");
            }
        }
        public string Id { get; set; }
        public string FacetCount
        {
            get
            {
                return _facetCount;
            }
            set
            {
                _facetCount = value;
                NotifyPropertyChanged("FacetCount");
            }
        }

        /// <summary>
        /// The event's backing field is left out of serialization, so subscribers such as views are
        /// not serialized along with the item.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
