/*
 * Lets the generic serializer write and read JSON text. The constructor registers converters for
 * strings, URIs and nullable int, float, double and bool, plus a fallback that uses ToString and a
 * static Parse. The overrides classify text as null, array, object or unit, split containers into
 * top-level items, split each item into name and content, and join values back with commas and
 * brackets. Numbers are formatted and parsed in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;

namespace GalaSoft.SimpleSerializer
{
    public class JsonSerializer : Serializer
    {
        /// <summary>
        /// Converters are keyed by exact type, so a plain int or bool has none here and only the
        /// nullable forms are handled as unit values.
        /// </summary>
        public JsonSerializer()
        {
            this.AddDefaultConverter(SerializeDefault, DeserializeDefault);
            this.AddConverter<string>(SerializeString, DeserializeString);
            this.AddConverter<Uri>(SerializeUri, DeserializeUri);
            this.AddConverter<int?>(SerializeNullableInt, DeserializeNullableInt);
            this.AddConverter<float?>(SerializeNullableFloat, DeserializeNullableFloat);
            this.AddConverter<double?>(SerializeNullableDouble, DeserializeNullableDouble);
            this.AddConverter<bool?>(SerializeNullableBool, DeserializeNullableBool);
        }

        /// <summary>
        /// Builds a value by reflection on the type's public static Parse, preferring the overload
        /// that takes a format provider. For int and "42" it calls int.Parse("42", invariant
        /// culture). A type with no Parse gets the text back unchanged.
        /// </summary>
        private static object DeserializeDefault(string serial, Type propertyType)
        {
            // Types that can parse in a given culture read the invariant text the writers produce.
            var parseMethod = propertyType.GetMethod("Parse", new[] { typeof(string), typeof(IFormatProvider) })
                ?? propertyType.GetMethod("Parse", new[] { typeof(string) });
            // The culture is passed only when the chosen Parse takes two parameters. The lambda
            // runs only after parseMethod is known to be non-null.
            Func<string, object[]> arguments = text => parseMethod.GetParameters().Length == 2 ? new object[] { text, CultureInfo.InvariantCulture } : new object[] { text };
            object value;
            if (parseMethod != null)
            {
                try
                {
                    value = parseMethod.Invoke(null, arguments(serial));
                }
                catch (TargetInvocationException)
                {
                    // When parsing fails, the text is taken to be quoted: the first and last
                    // characters are cut and the rest trimmed before one retry, so "\"12\"" parses
                    // as 12. A second failure is not caught.
                    serial = serial.Substring(1, serial.Length - 2).Trim();
                    value = parseMethod.Invoke(null, arguments(serial));
                }
            }
            else
            {
                return serial;
            }

            return value;
        }

        /// <summary>
        /// Writes "name":value using invariant formatting, so name "Age" and value 5 give "Age":5.
        /// With no name it writes the bare ToString text, and a null value writes nothing.
        /// </summary>
        private static string SerializeDefault(object propertyValue, string propertyName)
        {
            if (propertyValue == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                return propertyValue.ToString();
            }

            return string.Format(CultureInfo.InvariantCulture, "\"{0}\":{1}", propertyName, propertyValue);
        }

        private static string DeserializeString(string serial, Type propertyType)
        {
            // The literal null is compared before trimming and gives a null string instead of the
            // text "null".
            if (serial == "null")
            {
                return null;
            }

            // A quoted value is read as a JSON string, so every escape in it is undone; other text
            // only has "\/" unescaped, so "a\/b" becomes "a/b".
            string text = serial.Trim();
            if (text.Length > 1 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                return System.Text.Json.JsonSerializer.Deserialize<string>(text);
            }

            // Trim removes every leading and trailing quote, so a lone quote on one side is
            // dropped as well.
            return text.Trim(new char[] { '"' }).Replace("\\/", "/");
        }

        private static string SerializeString(string propertyValue, string propertyName)
        {
            // Quotes, backslashes and control characters in the value are escaped.
            return SerializeDefault(string.Format(CultureInfo.InvariantCulture, "\"{0}\"", JavaScriptEncoder.UnsafeRelaxedJsonEscaping.Encode(propertyValue)), propertyName);
        }

        private static Uri DeserializeUri(string serial, Type propertyType)
        {
            string uriString = DeserializeString(serial, propertyType);
            if (uriString == null)
            {
                return null;
            }

            if (uriString.IndexOf("://", StringComparison.Ordinal) > -1)
            {
                return new Uri(uriString, UriKind.Absolute);
            }

            return new Uri(uriString, UriKind.Relative);
        }

        private static string SerializeUri(Uri propertyValue, string propertyName)
        {
            // Goes through SerializeString, so the URI text is quoted and escaped like any other
            // string.
            return SerializeString(propertyValue.ToString(), propertyName);
        }

        private static int? DeserializeNullableInt(string serial, Type propertyType)
        {
            string stringValue = DeserializeString(serial, propertyType);
            int intValue;
            // Numbers are read and written in the invariant culture, whatever the device settings.
            if (stringValue != null && int.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
            {
                return intValue;
            }

            // Text that is not a whole number, such as "abc" or "1.5", also reads as null instead
            // of throwing.
            return null;
        }

        /// <summary>
        /// Writes "name":42 with the number unquoted, or "name":null when empty. The reader above
        /// accepts the number quoted or unquoted.
        /// </summary>
        private static string SerializeNullableInt(int? propertyValue, string propertyName)
        {
            if (propertyValue.HasValue)
            {
                return string.Format(CultureInfo.InvariantCulture, "\"{0}\":{1}", propertyName, propertyValue.Value.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "\"{0}\":null", propertyName);
            }
        }

        private static bool? DeserializeNullableBool(string serial, Type propertyType)
        {
            string stringValue = DeserializeString(serial, propertyType);
            bool boolValue;
            // bool.TryParse ignores case and surrounding whitespace, so "True" and " false " both
            // read; any other text gives null.
            if (stringValue != null && bool.TryParse(stringValue, out boolValue))
            {
                return boolValue;
            }

            return null;
        }

        private static string SerializeNullableBool(bool? propertyValue, string propertyName)
        {
            if (propertyValue.HasValue)
            {
                // Lowercase JSON literals are written directly because bool.ToString gives "True"
                // and "False".
                return string.Format(CultureInfo.InvariantCulture, "\"{0}\":{1}", propertyName, propertyValue.Value ? "true" : "false");
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "\"{0}\":null", propertyName);
            }
        }

        private static float? DeserializeNullableFloat(string serial, Type propertyType)
        {
            string stringValue = DeserializeString(serial, propertyType);
            float floatValue;
            // NumberStyles.Float accepts a sign, a decimal point and an exponent, so "1.5e3" reads
            // as 1500, while thousands separators such as "1,500" give null.
            if (stringValue != null && float.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
            {
                return floatValue;
            }

            return null;
        }

        private static string SerializeNullableFloat(float? propertyValue, string propertyName)
        {
            if (propertyValue.HasValue)
            {
                // Invariant formatting keeps a dot as the decimal separator, so 2.5 is written as
                // 2.5 on any device.
                return string.Format(CultureInfo.InvariantCulture, "\"{0}\":{1}", propertyName, propertyValue.Value.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "\"{0}\":null", propertyName);
            }
        }

        private static double? DeserializeNullableDouble(string serial, Type propertyType)
        {
            string stringValue = DeserializeString(serial, propertyType);
            double doubleValue;
            // Same rules as the float reader, with double range and precision.
            if (stringValue != null && double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
            {
                return doubleValue;
            }

            return null;
        }

        private static string SerializeNullableDouble(double? propertyValue, string propertyName)
        {
            if (propertyValue.HasValue)
            {
                return string.Format(CultureInfo.InvariantCulture, "\"{0}\":{1}", propertyName, propertyValue.Value.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "\"{0}\":null", propertyName);
            }
        }

        /// <summary>
        /// Classifies text by its first and last characters: the literal null, [..] as an array,
        /// {..} as an object, and anything else as a unit kept whole. Containers are split at
        /// commas outside strings and nested brackets, so {"a":1,"b":[2,3]} gives the items "a":1
        /// and "b":[2,3], with their quotes kept.
        /// </summary>
        protected override ParsedObjectInfo ParseObject(string propertyContent)
        {
            var info = new ParsedObjectInfo();
            string arrayOrObjectContent = null;
            // The comparison is exact, so null with surrounding spaces is treated as a unit value.
            if (propertyContent == "null")
            {
                info.Kind = ObjectKind.Null;
            }
            else
                if (propertyContent.StartsWith("[", StringComparison.Ordinal) && propertyContent.EndsWith("]", StringComparison.Ordinal))
                {
                    info.Kind = ObjectKind.Array;
                    arrayOrObjectContent = propertyContent.Substring(1, propertyContent.Length - 2).Trim();
                }
                else
                    if (propertyContent.StartsWith("{", StringComparison.Ordinal) && propertyContent.EndsWith("}", StringComparison.Ordinal))
                    {
                        info.Kind = ObjectKind.Object;

                        arrayOrObjectContent = propertyContent.Substring(1, propertyContent.Length - 2).Trim();
                    }
                    else
                    {
                        info.Kind = ObjectKind.Unit;
                        info.UnitContent = propertyContent;
                    }

            if (info.Kind == ObjectKind.Array || info.Kind == ObjectKind.Object)
            {
                // Empty brackets, as in [] or {}, give an empty item list instead of one empty
                // item.
                if (arrayOrObjectContent.Length > 0)
                {
                    var items = new List<string>();
                    // Depth counters for braces and square brackets. A comma splits items only
                    // when both counters are zero and no string is open.
                    int brackets = 0;
                    int sbrackets = 0;

                    bool inStr = false;
                    int length = arrayOrObjectContent.Length;
                    char current;
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < length; ++i)
                    {
                        current = arrayOrObjectContent[i];
                        switch (current)
                        {
                            case '{':
                                if (!inStr)
                                {
                                    ++brackets;
                                }
                                break;
                            case '}':
                                if (!inStr)
                                {
                                    --brackets;
                                }
                                break;
                            case '[':
                                if (!inStr)
                                {
                                    ++sbrackets;
                                }
                                break;
                            case ']':
                                if (!inStr)
                                {
                                    --sbrackets;
                                }
                                break;
                            case '"':
                                // A quote after an odd number of backslashes is escaped and doesn't
                                // toggle string state; in "a\\" the last quote ends the string.
                                int backslashes = 0;
                                while (i - backslashes > 0 && arrayOrObjectContent[i - backslashes - 1] == '\\')
                                {
                                    ++backslashes;
                                }

                                if (backslashes % 2 == 0)
                                {
                                    inStr = !inStr;
                                }
                                break;
                            default:
                                {
                                    if (brackets == 0 && sbrackets == 0 && !inStr && current == ',')
                                    {
                                        items.Add(sb.ToString());
                                        sb = new StringBuilder();
                                        continue;
                                    }

                                    // Spaces and line breaks outside strings are dropped so items
                                    // carry no layout whitespace; tabs are not in this set and are
                                    // kept.
                                    if (!inStr && (current == ' ' || current == '\r' || current == '\n'))
                                    {
                                        continue;
                                    }
                                }

                                break;
                        }

                        sb.Append(current);
                    }

                    // The text after the last comma becomes the final item, so 1,2,3 gives three
                    // items, and a trailing comma leaves an empty last item.
                    items.Add(sb.ToString());

                    info.ItemContents = items;
                }
                else
                {
                    info.ItemContents = new List<string>();
                }
            }

            return info;
        }

        /// <summary>
        /// Get the property name in given property serial.
        /// The property serial is somethink like "abc":"123". (For Json).
        /// If it's unit value, there will be no name. So we will return null.
        /// </summary>
        protected override string GetPropertyName(string propertySerial, out string propertyContent)
        {
            // Outer braces are removed first, so {"a":1} is read the same as "a":1.
            if (propertySerial.StartsWith("{", StringComparison.Ordinal)
                && propertySerial.EndsWith("}", StringComparison.Ordinal))
            {
                propertySerial = propertySerial.Substring(1, propertySerial.Length - 2).Trim();
            }

            int index = propertySerial.IndexOf(":", StringComparison.Ordinal);
            if (index < 0)
            {
                propertyContent = propertySerial;
                return null;
            }
            string propName = propertySerial.Substring(0, index).Trim();
            propertyContent = propertySerial.Substring(index + 1).Trim();
            // Drops the first and last characters, the quotes, so "abc" gives abc.
            return propName.Substring(1, propName.Length - 2);
        }

        /// <summary>
        /// Values 1 and 2 give [1,2], and the named form below gives "name":[1,2].
        /// </summary>
        protected override string ArrangeInArray(IEnumerable<string> values)
        {
            string combinedText = string.Join(",", values.ToArray());

            return string.Format(CultureInfo.InvariantCulture, "[{0}]", combinedText);
        }

        protected override string ArrangeInArray(string propertyName, IEnumerable<string> values)
        {
            string combinedText = string.Join(",", values.ToArray());

            return string.Format(CultureInfo.InvariantCulture, "\"{0}\":[{1}]", propertyName, combinedText);
        }

        protected override string ArrangeInObject(IEnumerable<string> propertiesNameValuePairs)
        {
            string combinedText = string.Join(",", propertiesNameValuePairs.ToArray());

            // Doubled braces in the format string write literal braces, so the pairs "a":1 and
            // "b":2 give {"a":1,"b":2}.
            return string.Format(CultureInfo.InvariantCulture, "{{{0}}}", combinedText);
        }

        protected override string ArrangeInObject(string propertyName, IEnumerable<string> propertiesNameValuePairs)
        {
            string combinedText = string.Join(",", propertiesNameValuePairs.ToArray());

            return string.Format(CultureInfo.InvariantCulture, "\"{0}\":{{{1}}}", propertyName, combinedText);
        }
    }
}
