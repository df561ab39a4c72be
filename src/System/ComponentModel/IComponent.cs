/*
 * Declares a disposable component with one special-name setter taking a string, width and height.
 */
using System.Runtime.CompilerServices;

namespace System.ComponentModel
{
    public interface IComponent : IDisposable
    {
        [SpecialName]
        void set_Site(string value, int width, int height);
    }
}
