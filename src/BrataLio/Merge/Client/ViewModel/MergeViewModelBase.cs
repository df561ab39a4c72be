/*
 * Base for view models: raises PropertyChanged by name and reports whether code runs in a design
 * tool.
 */
using System.ComponentModel;
using System.Windows;

namespace BrataLio.Merge.Client.ViewModel
{
    public class MergeViewModelBase : INotifyPropertyChanged
    {
        private static bool? _isInDesignMode;

        /// <summary>
        /// Reads DesignerProperties.IsInDesignTool on first use and caches it in a static field, so
        /// every view model shares one answer for the life of the process.
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get
            {
                if (!_isInDesignMode.HasValue)
                {
                    _isInDesignMode = DesignerProperties.IsInDesignTool;
                }

                return _isInDesignMode.Value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Raises the same event in the same way as NotifyPropertyChanged.
        /// </summary>
        protected void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
