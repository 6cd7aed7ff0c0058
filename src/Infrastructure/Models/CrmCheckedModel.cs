/*
 * Selectable wrapper around a CrmEntity for check lists. IsSelected raises PropertyChanged on
 * every set, even when the value does not change, and UnselectItem goes through it so bindings
 * update. Default and None build a fresh instance on each read, so changes to one never reach
 * another.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Properties;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class CrmCheckedModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public CrmEntity Entity { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the property name, so IsSelected raises its own name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void UnselectItem()
        {
            IsSelected = false;
        }

        public static CrmCheckedModel Default
        {
            get
            {
                return new CrmCheckedModel
                {
                    Entity = new CrmEntity()
                };
            }
        }

        /// <summary>
        /// None fills both Name and Type from the None resource string, while Default leaves the
        /// entity's fields at their defaults.
        /// </summary>
        public static CrmCheckedModel None
        {
            get
            {
                return new CrmCheckedModel
                {
                    Entity = new CrmEntity
                    {
                        Name = Properties.Resources.None,
                        Type = Properties.Resources.None
                    }
                };
            }
        }
    }
}
