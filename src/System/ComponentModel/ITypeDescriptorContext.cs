/*
 * Extends IServiceProvider with a read-only indexer keyed by sbyte that returns regex captures.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace System.ComponentModel
{
    public interface ITypeDescriptorContext : IServiceProvider
    {
        /// <summary>
        /// The indexer compiles to a property named PropertyDescriptor rather than Item.
        /// </summary>
        [IndexerName("PropertyDescriptor")]
        CaptureCollection this[sbyte value] { get; }
    }
}
