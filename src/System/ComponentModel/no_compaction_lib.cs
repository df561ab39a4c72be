using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace System.ComponentModel
{
    public interface ITypeDescriptorContext : IServiceProvider
    {
        /// <summary>
        /// IndexerName makes the indexer compile to get_PropertyDescriptor instead of the default
        /// get_Item.
        /// </summary>
        [IndexerName("PropertyDescriptor")]
        CaptureCollection this[sbyte value] { get; }
    }
    public interface IComponent : IDisposable
    {
        /// <summary>
        /// SpecialName marks this as an accessor-style method even though it takes three arguments.
        /// </summary>
        [SpecialName]
        void set_Site(string value, int width, int height);
    }
}
