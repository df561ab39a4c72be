namespace GalaSoft.SimpleSerializer
{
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
