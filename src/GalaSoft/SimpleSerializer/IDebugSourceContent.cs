namespace GalaSoft.SimpleSerializer
{
    /// <summary>
    /// Extending this interface permits a SerializableBase object to
    /// receive the generated Xml code
    /// </summary>
    public interface IDebugSourceContent
    {
        /// <summary>
        /// Called with the generated Xaml if applicable
        /// </summary>
        /// <param name="content">The generated Xaml</param>
        void OnSourceContent(string content);
    }
}
