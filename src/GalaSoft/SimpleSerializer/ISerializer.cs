namespace GalaSoft.SimpleSerializer
{
    /// <summary>
    /// Serializes and deserializes an object using the simple
    /// serialization mechanism
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// Converts an object into a Xaml string
        /// </summary>
        /// <param name="element">The object to serialize</param>
        /// <returns>The serialized object</returns>
        string Serialize(object element);

        /// <summary>
        /// Parses a string containing a Xaml object and of creates an instance from it
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize. For this
        /// deserialization to work, T must have a constructor with no parameters
        /// </typeparam>
        /// <param name="content">The string to deserialize</param>
        /// <returns>The object</returns>
        T Deserialize<T>(string content);
    }
}
