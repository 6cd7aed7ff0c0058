/*
 * Base view model that gives tree nodes an id, a title and an IsLastElement flag. Each setter goes
 * through MVVM Light's Set, which stores the value and raises PropertyChanged only when it differs
 * from the current one, so bound views refresh.
 */
using GalaSoft.MvvmLight;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class NodeIdTitleModel : ViewModelBase
    {
        #region Properties

        private string _nodeId;
        private string _title;
        private bool _isLastElement;

        public string NodeId
        {
            get => _nodeId;
            set
            {
                Set(ref _nodeId, value);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                Set(ref _title, value);
            }
        }

        public bool IsLastElement
        {
            get => _isLastElement;
            set
            {
                Set(ref _isLastElement, value);
            }
        }

        #endregion
    }
}
