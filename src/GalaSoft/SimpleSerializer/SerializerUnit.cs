using System;

namespace GalaSoft.SimpleSerializer
{
    /// <summary>
    /// Support class for serialization and deserialization
    /// </summary>
    internal class SerializerUnit
    {
    }

    /// <summary>
    /// Support class for serialization and deserialization
    /// </summary>
    /// <typeparam name="T">The type that this unit will serialize and deserialize</typeparam>
    internal class SerializerUnit<T> : SerializerUnit, ISerializeWithObject
    {
        /// <summary>
        /// Calls the passed serializer routine with correct typecasting
        /// </summary>
        /// <param name="propertyValue">The object to serialize</param>
        /// <param name="propertyName">The name of the object</param>
        public string SerializeWithObject(
            object propertyValue,
            string propertyName)
        {
            // The cast throws InvalidCastException if the value is not a T.
            return this.Serializer((T)propertyValue, propertyName);
        }

        /// <summary>
        /// Calls the passed deserializer routine with correct typecasting
        /// </summary>
        /// <param name="serial">The serial string of the serialized object</param>
        /// <param name="type">The underlying type</param>
        public object DeserializeWithObject(string serial, Type type)
        {
            // No cast is needed here because T boxes to object on return.
            return this.Deserializer(serial, type);
        }

        /// <summary>
        /// Gets or sets the serialization routine
        /// </summary>        
        public Func<T, string, string> Serializer { get; set; }

        /// <summary>
        /// Gets or sets the deserialization routine
        /// </summary>        
        public Func<string, Type, T> Deserializer { get; set; }
    }
}
