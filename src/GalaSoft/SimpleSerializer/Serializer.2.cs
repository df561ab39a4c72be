using System;
using System.Windows;


namespace GalaSoft.SimpleSerializer
{
    /// <summary>
    /// Lets a value convert itself to and from its serialized string when stored as the named
    /// property.
    /// </summary>
    interface ISerializeWithObject
    {
        string SerializeWithObject(object propertyValue, string propertyName);
        object DeserializeWithObject(string serial, Type propertyType);
    }

    /// <summary>
    /// Indicates the type of an object
    /// </summary>
    public enum ObjectKind
    {
        /// <summary>
        /// Object is some kind of array
        /// </summary>
        Array,
        /// <summary>
        /// Object is a class
        /// </summary>
        Object,
        /// <summary>
        /// Object is a simple type, such as int
        /// </summary>
        Unit,
        /// <summary>
        /// Object is null
        /// </summary>
        Null
    }
}
