/*
 * Declares converting a property value to a string and back, given its type.
 */
using System;

namespace GalaSoft.SimpleSerializer
{
    interface ISerializeWithObject
    {
        string SerializeWithObject(object propertyValue, string propertyName);
        object DeserializeWithObject(string serial, Type propertyType);
    }
}
