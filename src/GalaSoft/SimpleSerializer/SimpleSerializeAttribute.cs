using System;

namespace GalaSoft.SimpleSerializer
{
    /// <summary>
    /// Flags a property of a class to participate in the serialization and parsing process.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class SimpleSerializeAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the Name of the property that must be used when 
        /// serializing or parsing a buffer. Default is the property Name.
        /// </summary>
        /// <value>The Name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Specifies if the property should be parsed with the other properties of 
        /// the class, or if it should handle parsing itself using the ParseContent
        /// method of the parser. Default is false.
        /// </summary>
        /// <value><c>true</c> is the ParseContent method is to be customized.</value>
        public bool DontParseContent { get; set; }

        /// <summary>
        /// Specifies if the property should be ignored when serializing or parsing the buffer.
        /// For example, if you don't want a field to appear while serializing. 
        /// Default is false.
        /// </summary>
        public bool Ignore { get; set; }
    }
}
