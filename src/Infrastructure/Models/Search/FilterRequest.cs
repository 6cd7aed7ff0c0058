/*
 * Holds search filter state. FilterRequest is a plain carrier of the title-only and exact-phrase
 * switches, with the chosen types and tags as strings. Filter is the bindable form for the WPF
 * controls: each setter stores the value and raises PropertyChanged with the property name filled
 * in by CallerMemberName, so bound views refresh. The constructor starts with empty selections and
 * tag collections.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    public class FilterRequest
    {
        public bool TitleOnly { get; set; }

        public bool ExactPhrase { get; set; }

        public string SelectedFilterTypes { get; set; }

        public string SelectedFilterTags { get; set; }
    }

    public class Filter : INotifyPropertyChanged
    {
    private bool _titleOnly;
    private bool _exactPhrase;
    private List<CheckedItem> _selectedTypes;
    private List<TagItem> _selectedTags;

        /// <summary>
        /// Raises no change notification, so assigning a new list after binding does not reach the
        /// view.
        /// </summary>
        public List<CheckedItem> AvailableFileTypes { get; set; } = new List<CheckedItem>();

        /// <summary>
        /// Static, so one list is shared by every Filter; each constructor call replaces it with an
        /// empty list, clearing what earlier instances stored.
        /// </summary>
        public static List<TagItem> PreviousTagList { get; set; }

        public Filter()
        {
            PreviousTagList = new List<TagItem>();
            SelectedTypes = new List<CheckedItem>();
            SelectedTags = new List<TagItem>();
            NewTags = new System.Collections.ObjectModel.ObservableCollection<TagItem>();
        }

        public bool TitleOnly
        {
            get => _titleOnly;
            set
            {
                _titleOnly = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged();
            }
        }

        public bool ExactPhrase
        {
            get => _exactPhrase;
            set
            {
                _exactPhrase = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only replacing the list notifies; adding or removing items raises nothing, because
        /// List&lt;T&gt; has no change events.
        /// </summary>
        public List<CheckedItem> SelectedTypes
        {
            get => _selectedTypes;
            set
            {
                _selectedTypes = value;
                OnPropertyChanged();
            }
        }

        public List<TagItem> SelectedTags
        {
            get => _selectedTags;
            set
            {
                _selectedTags = value;
                OnPropertyChanged();
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<TagItem> _newTags;
        /// <summary>
        /// An ObservableCollection, so item changes notify through its own CollectionChanged, while
        /// replacing the whole collection notifies through PropertyChanged.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<TagItem> NewTags
        {
            get => _newTags;
            set
            {
                _newTags = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
