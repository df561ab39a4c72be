/*
 * Base view model for layout content with an Id, the source layout item and a notifying Tag.
 */
namespace BrataLio.Merge.Client.ViewModel
{
    public abstract class LayoutContentBase : MergeViewModelBase
    {
        private object _tag;

        public string Id { get; internal set; }

        /// <summary>
        /// The change test compares references, so assigning a second boxed 5 over a boxed 5 still
        /// raises Tag.
        /// </summary>
        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                if (_tag != value)
                {
                    _tag = value;
                    NotifyPropertyChanged("Tag");
                }
            }
        }

        public Data.Layout.LayoutItem Data { get; internal set; }
    }
}
