/*
 * Turns objects into text and back by reflection, leaving the syntax to subclasses through
 * ParseObject, GetPropertyName and the ArrangeIn methods. Writing picks, by runtime type, a
 * registered converter, then a list for IEnumerable, then an object built from public properties
 * in name order. Reading asks ParseObject for the kind of text and builds a list, an object or a
 * unit value, recursing into items and properties. An attribute cache on the instance is cleared
 * at the start of each public call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace GalaSoft.SimpleSerializer
{
    public abstract class Serializer : ISerializer
    {
        /// <summary>
        /// The fallback set by AddDefaultConverter; GetConverter returns it for types with no
        /// registered converter.
        /// </summary>
        private SerializerUnit<object> _objectSerializer;

        /// <summary>
        /// Converters keyed by exact type, so a subclass or an implemented interface of a
        /// registered type does not match.
        /// </summary>
        private readonly Dictionary<Type, SerializerUnit> _serializerUnits = new Dictionary<Type, SerializerUnit>();

        /// <summary>
        /// Caches SimpleSerialize attribute lookups for one public call, storing null for members
        /// that have none.
        /// </summary>
        private Dictionary<ICustomAttributeProvider, SimpleSerializeAttribute> _customAttribsCache = new Dictionary<ICustomAttributeProvider, SimpleSerializeAttribute>();

        /// <summary>
        /// When set, GetConverter throws for a type with no converter instead of returning the
        /// fallback.
        /// </summary>
        public bool ThrowExceptionOnUnfoundType { get; set; }

        public string Serialize(object element)
        {
            _customAttribsCache.Clear();
            // A top-level value has no name, so it is written bare, for example {...} for an
            // object.
            return Serialize(element, null);
        }

        public TObject Deserialize<TObject>(string content)
        {
            _customAttribsCache.Clear();
            // The cast fails if the text builds something that is not a TObject, and the literal
            // null gives null.
            return (TObject)DeserializeWithObject(typeof(TObject), content);
        }

        private TimeSpan _totaljsonParsingTime = TimeSpan.Zero;

        public TimeSpan ParsingTime
        {
            get
            {
                return _totaljsonParsingTime;
            }
        }

        private TimeSpan _totalReflectionTime = TimeSpan.Zero;

        public TimeSpan ReflectionTime
        {
            get
            {
                return _totalReflectionTime;
            }
        }

        private TimeSpan _totalSerializeTime = TimeSpan.Zero;

        public TimeSpan TotalSerializeTime
        {
            get
            {
                return _totalSerializeTime;
            }
        }

        /// <summary>
        /// Each element is written without a name, so items are read back by position: 1 and 2
        /// under "Ids" give "Ids":[1,2].
        /// </summary>
        private string SerializeFromEnumerable(IEnumerable list, string propertyName)
        {
            var values = new List<string>();
            foreach (object element in list)
            {
                // A null entry is written as null, which reads back as a null entry.
                values.Add(element == null ? "null" : Serialize(element, null));
            }

            if (propertyName != null)
            {
                return ArrangeInArray(propertyName, values);
            }
            else
            {
                return ArrangeInArray(values);
            }
        }

        private bool HasSerializerUnit(Type elementType)
        {
            return _serializerUnits.ContainsKey(elementType);
        }

        private string Serialize(object element, string propertyName)
        {
            // Throws on a null element; null property values are filtered out by SerializeObject,
            // and null list entries by SerializeFromEnumerable, before they reach this point.
            Type elementType = element.GetType();

            // An exact registered type wins over IEnumerable, which is why a string, itself
            // enumerable, is written as a string and not as a list of characters.
            if (HasSerializerUnit(elementType))
            {
                return SerializeUnit(propertyName, elementType, element);
            }

            if (element is IEnumerable)
            {
                return SerializeFromEnumerable((IEnumerable)element, propertyName);
            }

            // Anything else is written property by property.
            return SerializeObject(propertyName, elementType, element);
        }

        private string SerializeProperty(PropertyInfo p, object propertyValue)
        {
            return SerializeUnit(p.Name, p.PropertyType, propertyValue);
        }

        /// <summary>
        /// Returns null when no converter is registered for the exact type.
        /// </summary>
        private string SerializeUnit(string propertyName, Type propertyType, object propertyValue)
        {
            var converterObject = TryGetConverter(propertyType);
            if (converterObject != null)
            {
                return converterObject.SerializeWithObject(propertyValue, propertyName);
            }

            return null;
        }

        private string SerializeObject(string propertyName, Type elementType, object element)
        {
            // Sorting by name gives the same property order in the output on every run.
            IOrderedEnumerable<PropertyInfo> properties = from p
                                                              in elementType.GetProperties()
                                                          orderby p.Name
                                                          select p;

            List<string> values = new List<string>();

            properties.ToList().ForEach(p =>
            {
                object propertyValue = null;

                try
                {
                    // A getter that throws is treated as returning null, so the property is left
                    // out.
                    propertyValue = p.GetValue(element, null);
                }
                catch
                {

                }

                // Null values are skipped entirely: they are absent from the text rather than
                // written as null.
                if (propertyValue != null)
                {
                    // A SimpleSerialize attribute on the property can drop it from the text or
                    // give it another name there.
                    SimpleSerializeAttribute attr = GetSimpleSerializable(p);

                    if (attr != null && attr.Ignore)
                    {
                        return;
                    }

                    string name;
                    if (attr != null && attr.Name != null)
                    {
                        name = attr.Name;
                    }
                    else
                    {
                        name = p.Name;
                    }

                    // Nullable values arrive boxed as their underlying type, so the declared type
                    // picks the converter when one is registered for it.
                    values.Add(HasSerializerUnit(p.PropertyType) ? SerializeUnit(name, p.PropertyType, propertyValue) : Serialize(propertyValue, name));
                }
            });

            // With no name, as for a top-level value or a list item, the object is written as a
            // bare {...}.
            if (string.IsNullOrEmpty(propertyName))
            {
                return ArrangeInObject(values);
            }

            return ArrangeInObject(propertyName, values);
        }

        /// <summary>
        /// Creates the list type with its parameterless constructor and fills it with items read as
        /// its first generic argument. A class such as one deriving from List&lt;int&gt; takes that
        /// argument from its base type. A type that is not an IList gives null.
        /// </summary>
        private IList DeserializeIntoList(Type type, string content, ParsedObjectInfo info)
        {
            object listObject = Activator.CreateInstance(type);

            // A type implementing IDebugSourceContent receives the raw text it was read from,
            // before any items are added.
            if (listObject is IDebugSourceContent)
            {
                (listObject as IDebugSourceContent).OnSourceContent(content);
            }

            if (!(listObject is IList))
            {
                return null;
            }

            IList list = (IList)listObject;

            if (info.ItemContents != null)
            {
                Type[] gt = type.GetGenericArguments();
                if (gt == null || gt.Length == 0)
                {
                    gt = type.BaseType.GetGenericArguments();
                }

                Type elementType = gt[0];

                object element;
                foreach (string itemContent in info.ItemContents)
                {
                    element = DeserializeWithObject(elementType, itemContent);
                    list.Add(element);
                }
            }

            return list;
        }

        /// <summary>
        /// Creates the type with its parameterless constructor, maps each "name":content item by
        /// name, and sets each public property whose serial name matches, reading its value
        /// recursively. Items with no matching property are ignored, and properties with no
        /// matching item keep their default.
        /// </summary>
        private object DeserializeIntoObject(Type type, string content, ParsedObjectInfo info)
        {
            object element = Activator.CreateInstance(type);

            if (element is IDebugSourceContent)
            {
                (element as IDebugSourceContent).OnSourceContent(content);
            }

            if (info.ItemContents == null)
            {
                return element;
            }

            // A type whose SimpleSerialize attribute has a name may arrive wrapped in one property
            // of that name, such as {"Game":{...}} for the name Game. The inner content is then
            // read as the type itself.
            if (info.ItemContents.Count == 1)
            {
                var attr = GetSimpleSerializable(type);
                if (attr != null && attr.Name != null)
                {
                    string propContent;
                    var propName = GetPropertyName(info.ItemContents[0], out propContent);
                    if (propName != null && propContent != null && propName == attr.Name)
                    {
                        return DeserializeWithObject(type, propContent);
                    }
                }
            }

            Dictionary<string, string> propContents = new Dictionary<string, string>();
            string tempPropContent;
            string tempPropName;
            foreach (string prop in info.ItemContents)
            {
                tempPropName = GetPropertyName(prop, out tempPropContent);
                if (tempPropName != null && tempPropContent != null)
                {
                    // If a name repeats, its last value wins.
                    propContents[tempPropName] = tempPropContent;
                }
            }

            PropertyInfo[] properties = type.GetProperties();
            SimpleSerializeAttribute attr2;
            string serialName;
            string propertyContent;
            object propertyValue;

            foreach (PropertyInfo p in properties)
            {
                attr2 = GetSimpleSerializable(p);

                if (attr2 != null && attr2.Ignore)
                {
                    continue;
                }

                if (attr2 != null && attr2.Name != null)
                {
                    serialName = attr2.Name;
                }
                else
                {
                    serialName = p.Name;
                }

                if (propContents.TryGetValue(serialName, out propertyContent))
                {
                    // DontParseContent assigns the raw text, still in JSON form with its quotes,
                    // so that property has to accept a string.
                    if (attr2 != null && attr2.DontParseContent)
                    {
                        p.SetValue(element, propertyContent, null);
                    }
                    else
                    {
                        propertyValue = DeserializeWithObject(p.PropertyType, propertyContent);

                        p.SetValue(element, propertyValue, null);
                    }
                }
            }

            return element;
        }

        /// <summary>
        /// Central dispatch for reading. The subclass's ParseObject picks the kind, each kind goes
        /// to its builder, and null text gives null.
        /// </summary>
        private object DeserializeWithObject(Type type, string content)
        {
            object element = null;
            ParsedObjectInfo info = ParseObject(content);

            switch (info.Kind)
            {
                case ObjectKind.Array:
                    element = DeserializeIntoList(type, content, info);
                    break;
                case ObjectKind.Object:
                    element = DeserializeIntoObject(type, content, info);
                    break;
                case ObjectKind.Unit:
                    element = DeserializeUnit(type, info.UnitContent);
                    break;
                case ObjectKind.Null:
                    element = null;
                    break;
                default:
                    break;
            }

            return element;
        }

        /// <summary>
        /// Unit values use registered converters only. With none for the exact type the result is
        /// null: under JsonSerializer a plain int reads as null, because only int? is registered.
        /// </summary>
        private object DeserializeUnit(Type propertyType, string propertyContent)
        {
            object value = null;
            var converterObject = TryGetConverter(propertyType);
            if (converterObject != null)
            {
                value = converterObject.DeserializeWithObject(propertyContent, propertyType);
            }

            return value;
        }

        /// <summary>
        /// ParseObject classifies text and splits containers into items, and GetPropertyName splits
        /// one item into name and content, returning null for unnamed ones.
        /// </summary>
        protected abstract ParsedObjectInfo ParseObject(string propertyContent);

        protected abstract string GetPropertyName(string propertySerial, out string propertyContent);

        protected abstract string ArrangeInArray(IEnumerable<string> values);

        protected abstract string ArrangeInArray(string propertyName, IEnumerable<string> values);

        protected abstract string ArrangeInObject(IEnumerable<string> propertiesNameValuePairs);

        protected abstract string ArrangeInObject(string propertyName, IEnumerable<string> propertiesNameValuePairs);

        /// <summary>
        /// Uses the first SimpleSerialize attribute declared directly on the member or type,
        /// ignoring inherited ones, and caches the result, null included, until the next public
        /// call.
        /// </summary>
        private SimpleSerializeAttribute GetSimpleSerializable(ICustomAttributeProvider type)
        {
            SimpleSerializeAttribute result;
            if (!_customAttribsCache.TryGetValue(type, out result))
            {
                result = null;
                var attrs = type.GetCustomAttributes(typeof(SimpleSerializeAttribute), false);
                if (attrs.Length > 0)
                {
                    result = (SimpleSerializeAttribute)attrs[0];
                }

                _customAttribsCache.Add(type, result);
            }

            return result;
        }

        /// <summary>
        /// Registering a type again replaces its converter. The unit is stored under typeof(T)
        /// exactly, so int and int? need separate converters.
        /// </summary>
        public void AddConverter<T>(Func<T, string, string> serializer, Func<string, Type, T> deserializer)
        {
            var type = typeof(T);
            var unit = new SerializerUnit<T>()
            {
                Serializer = serializer,
                Deserializer = deserializer
            };

            if (_serializerUnits.ContainsKey(type))
            {
                _serializerUnits[type] = unit;
            }
            else
            {
                _serializerUnits.Add(type, unit);
            }
        }

        /// <summary>
        /// There is a single fallback, and a later call replaces it.
        /// </summary>
        public void AddDefaultConverter(Func<object, string, string> serializer, Func<string, Type, object> deserializer)
        {
            _objectSerializer = new SerializerUnit<object>()
            {
                Serializer = serializer,
                Deserializer = deserializer
            };
        }

        /// <summary>
        /// Unlike TryGetConverter, this never returns null for an unregistered type: it throws when
        /// ThrowExceptionOnUnfoundType is set.
        /// </summary>
        private ISerializeWithObject GetConverter(Type type)
        {
            if (_serializerUnits.ContainsKey(type))
            {
                return _serializerUnits[type] as ISerializeWithObject;
            }

            if (ThrowExceptionOnUnfoundType)
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture,
                        "Cannot serialize, please provide a serializer for type {0}",
                        type.FullName));
            }

            // if no converter defined, return the default converter
            return _objectSerializer;
        }

        /// <summary>
        /// Returns null instead of the fallback; this is the lookup the unit read and write paths
        /// above use.
        /// </summary>
        private ISerializeWithObject TryGetConverter(Type type)
        {
            if (_serializerUnits.ContainsKey(type))
            {
                return _serializerUnits[type] as ISerializeWithObject;
            }

            return null;
        }
    }
}
