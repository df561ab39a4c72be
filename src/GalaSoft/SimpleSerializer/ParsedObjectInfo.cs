/*
 * Carries the result of parsing: an ObjectKind, a list of item strings and one unit string.
 */
using System.Collections.Generic;

namespace GalaSoft.SimpleSerializer
{
    public class ParsedObjectInfo
    {
        public ObjectKind Kind { get; set; }
        public List<string> ItemContents { get; set; }
        public string UnitContent { get; set; }
    }
}
