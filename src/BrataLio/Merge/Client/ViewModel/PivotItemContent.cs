/*
 * Bindable view model for one pivot page: its header name, its selection flag and the layout view
 * model shown inside it. Each setter raises a change notification only when the value differs, so
 * assigning the same value again is silent.
 */
using BrataLio.Merge.Client.Service;

namespace BrataLio.Merge.Client.ViewModel
{
    public class PivotItemContent : MergeViewModelBase
    {
        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// PivotLayoutContent.FromLayoutData sets this from the pivot's nested layout. It stays
        /// null when the pivot has none.
        /// </summary>
        LayoutContentBase _content;
        public LayoutContentBase LayoutContent
        {
            get { return _content; }
            set
            {
                if (_content != value)
                {
                    _content = value;
                    NotifyPropertyChanged("LayoutContent");
                }
            }
        }

    }
}
