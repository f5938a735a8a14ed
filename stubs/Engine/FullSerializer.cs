// Stand-in for the FullSerializer library's serializer, written on Newtonsoft.Json.
// Members are the public instance fields (inherited ones included), non-public fields marked
// [SerializeField], and public auto-properties with a public get and set; [NonSerialized] and
// static fields are skipped. Writing: nulls as null, enums as names, no $type. Reading is strict:
// an unknown key is a warning, a value of the wrong kind is a failure.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    /// <summary>
    /// A JSON value; JSON null is held as a null JValue, never as a null token.
    /// </summary>
    public sealed class fsData
    {
        public fsData(JToken token)
        {
            Token = token ?? JValue.CreateNull();
        }

        public JToken Token { get; private set; }

        public bool IsNull
        {
            get { return Token.Type == JTokenType.Null || Token.Type == JTokenType.Undefined; }
        }

        public override string ToString()
        {
            return Token.ToString(Formatting.None);
        }
    }

    /// <summary>
    /// The outcome of a serializer call: failed or not, with its messages.
    /// </summary>
    public struct fsResult
    {
        private List<string> _messages;
        private bool _failed;

        public static readonly fsResult Success = new fsResult();

        public bool Succeeded { get { return !_failed; } }
        public bool Failed { get { return _failed; } }
        public bool HasWarnings { get { return !_failed && _messages != null && _messages.Count > 0; } }

        public IEnumerable<string> RawMessages
        {
            get { return _messages ?? (IEnumerable<string>)new string[0]; }
        }

        public string FormattedMessages
        {
            get { return string.Join(",\n", RawMessages); }
        }

        public static fsResult Fail(string message)
        {
            return new fsResult { _failed = true, _messages = new List<string> { message } };
        }

        public static fsResult Warn(IEnumerable<string> warnings)
        {
            var list = new List<string>(warnings);
            return new fsResult { _messages = list.Count > 0 ? list : null };
        }

        /// <summary>
        /// Throws when the call failed or produced any warning.
        /// </summary>
        public void AssertSuccessWithoutWarnings()
        {
            if (_failed || HasWarnings)
            {
                throw new Exception((_failed ? "fsResult failed: " : "fsResult has warnings: ") + FormattedMessages);
            }
        }
    }

    public static class fsJsonPrinter
    {
        /// <summary>
        /// JSON on one line, numbers in invariant culture.
        /// </summary>
        public static string CompressedJson(fsData data)
        {
            if (data == null) return "null";
            return data.Token.ToString(Formatting.None);
        }
    }

    public static class fsJsonParser
    {
        /// <summary>
        /// Throws an Exception naming the fault when the text is not one JSON value.
        /// </summary>
        public static fsData Parse(string input)
        {
            if (input == null) throw new Exception("fsJsonParser: cannot parse null text");
            try
            {
                using (var reader = new JsonTextReader(new StringReader(input)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    var settings = new JsonLoadSettings
                    {
                        DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Error,
                        CommentHandling = CommentHandling.Ignore
                    };
                    var token = JToken.ReadFrom(reader, settings);
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            throw new JsonReaderException("Additional text after the JSON value, line " +
                                                          reader.LineNumber + ", position " + reader.LinePosition);
                        }
                    }
                    return new fsData(token);
                }
            }
            catch (JsonException ex)
            {
                throw new Exception("fsJsonParser: malformed JSON: " + ex.Message, ex);
            }
        }
    }

    public class fsSerializer
    {
        private const int MaxDepth = 64;

        /// <summary>
        /// Writes the members of the value's own (runtime) type; data is null on failure.
        /// </summary>
        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            try
            {
                // The storageType argument is ignored in this stub: members come only from the
                // runtime type of the value.
                data = new fsData(Write(instance, "$", 0));
                return fsResult.Success;
            }
            catch (SerializationFault fault)
            {
                data = null;
                return fsResult.Fail(fault.Message);
            }
        }

        /// <summary>
        /// Reads data as storageType; an existing class instance in result is filled in place.
        /// </summary>
        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            var warnings = new List<string>();
            try
            {
                var token = data == null ? JValue.CreateNull() : data.Token;
                result = Read(token, storageType, result, "$", warnings);
                return fsResult.Warn(warnings);
            }
            catch (SerializationFault fault)
            {
                return fsResult.Fail(fault.Message);
            }
        }

        private sealed class SerializationFault : Exception
        {
            public SerializationFault(string message) : base(message) { }
        }

        private sealed class Member
        {
            public string Name;
            public Type Type;
            public FieldInfo Field;
            public PropertyInfo Property;

            public object Get(object owner)
            {
                return Field != null ? Field.GetValue(owner) : Property.GetValue(owner, null);
            }

            public void Set(object owner, object value)
            {
                if (Field != null) Field.SetValue(owner, value);
                else Property.SetValue(owner, value, null);
            }
        }

        private static readonly Dictionary<Type, List<Member>> MembersCache = new Dictionary<Type, List<Member>>();

        private static List<Member> GetMembers(Type type)
        {
            lock (MembersCache)
            {
                List<Member> members;
                if (MembersCache.TryGetValue(type, out members)) return members;

                members = new List<Member>();
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }

                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                           BindingFlags.DeclaredOnly;
                foreach (var t in chain)
                {
                    foreach (var field in t.GetFields(flags))
                    {
                        if (field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (field.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
                        if (!field.IsPublic && !HasSerializeField(field)) continue;
                        AddMember(members, new Member { Name = field.Name, Type = field.FieldType, Field = field });
                    }
                    foreach (var property in t.GetProperties(flags))
                    {
                        if (property.GetIndexParameters().Length > 0) continue;
                        var getter = property.GetGetMethod();
                        var setter = property.GetSetMethod();
                        if (getter == null || setter == null) continue;
                        var backing = t.GetField("<" + property.Name + ">k__BackingField", flags);
                        if (backing == null || backing.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        AddMember(members, new Member { Name = property.Name, Type = property.PropertyType, Property = property });
                    }
                }

                MembersCache[type] = members;
                return members;
            }
        }

        /// <summary>
        /// A member of a derived class replaces a base member of the same name.
        /// </summary>
        private static void AddMember(List<Member> members, Member member)
        {
            members.RemoveAll(m => m.Name == member.Name);
            members.Add(member);
        }

        private static bool HasSerializeField(FieldInfo field)
        {
            foreach (var attribute in field.GetCustomAttributesData())
            {
                var name = attribute.AttributeType.FullName;
                if (name == "UnityEngine.SerializeField" || name == "UnityEngine.SerializeFieldAttribute") return true;
            }
            return false;
        }

        // ---------------------------------------------------------------- writing

        private JToken Write(object value, string path, int depth)
        {
            if (value == null) return JValue.CreateNull();
            // A cycle fails here once it passes 64 levels. FullSerializer instead marks repeated
            // references with $id and $ref, so cyclic graphs serialize.
            if (depth > MaxDepth) throw new SerializationFault(path + ": nested deeper than " + MaxDepth + " levels (a cycle?)");

            var type = value.GetType();

            if (value is string) return new JValue((string)value);
            if (value is bool) return new JValue((bool)value);
            if (value is char) return new JValue(value.ToString());

            if (type.IsEnum)
            {
                var name = Enum.GetName(type, value);
                if (name == null) throw new SerializationFault(path + ": " + value + " is not a named value of enum " + type.Name);
                return new JValue(name);
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                    return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                case TypeCode.UInt64:
                    return new JValue((ulong)value);
                case TypeCode.Single:
                    return new JValue((float)value);
                case TypeCode.Double:
                    return new JValue((double)value);
                case TypeCode.Decimal:
                    return new JValue((decimal)value);
            }

            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var obj = new JObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    var key = entry.Key as string;
                    // A dictionary with non-string keys fails in this stub. FullSerializer writes
                    // such a dictionary as an array of key/value pairs.
                    if (key == null) throw new SerializationFault(path + ": only dictionaries with string keys are supported");
                    obj[key] = Write(entry.Value, path + "." + key, depth + 1);
                }
                return obj;
            }

            var enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                var array = new JArray();
                int i = 0;
                foreach (var item in enumerable)
                {
                    array.Add(Write(item, path + "[" + i + "]", depth + 1));
                    i++;
                }
                return array;
            }

            if (type.IsPrimitive || type.IsPointer || typeof(Delegate).IsAssignableFrom(type))
            {
                throw new SerializationFault(path + ": cannot serialize a value of type " + type.FullName);
            }

            var result = new JObject();
            foreach (var member in GetMembers(type))
            {
                result[member.Name] = Write(member.Get(value), path + "." + member.Name, depth + 1);
            }
            return result;
        }

        // ---------------------------------------------------------------- reading

        private object Read(JToken token, Type type, object existing, string path, List<string> warnings)
        {
            var nullable = Nullable.GetUnderlyingType(type);
            bool isNull = token.Type == JTokenType.Null || token.Type == JTokenType.Undefined;
            if (isNull)
            {
                if (type.IsValueType && nullable == null)
                {
                    throw new SerializationFault(path + ": null cannot be read into " + TypeName(type));
                }
                return null;
            }
            if (nullable != null) type = nullable;

            if (type == typeof(object)) return ToPlainObject(token);

            if (type == typeof(string))
            {
                Expect(token, JTokenType.String, type, path);
                return (string)((JValue)token).Value;
            }

            if (type == typeof(bool))
            {
                Expect(token, JTokenType.Boolean, type, path);
                return (bool)((JValue)token).Value;
            }

            if (type.IsEnum)
            {
                Expect(token, JTokenType.String, type, path);
                var name = (string)((JValue)token).Value;
                if (!Enum.GetNames(type).Contains(name))
                {
                    throw new SerializationFault(path + ": \"" + name + "\" is not a value of enum " + TypeName(type));
                }
                return Enum.Parse(type, name);
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    Expect(token, JTokenType.Integer, type, path);
                    return ReadInteger((JValue)token, type, path);
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    if (token.Type != JTokenType.Integer) Expect(token, JTokenType.Float, type, path);
                    return ReadReal((JValue)token, type, path);
                case TypeCode.Char:
                case TypeCode.DateTime:
                    // Reading a char or a DateTime fails in this stub. FullSerializer reads both;
                    // DateTime goes through its date converter.
                    throw new SerializationFault(path + ": reading " + TypeName(type) + " is not supported");
            }

            if (type.IsArray)
            {
                Expect(token, JTokenType.Array, type, path);
                var elementType = type.GetElementType();
                var items = (JArray)token;
                var array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Read(items[i], elementType, null, path + "[" + i + "]", warnings), i);
                }
                return array;
            }

            var listElement = ListElementType(type);
            if (listElement != null)
            {
                Expect(token, JTokenType.Array, type, path);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(listElement));
                int i = 0;
                foreach (var item in (JArray)token)
                {
                    list.Add(Read(item, listElement, null, path + "[" + i + "]", warnings));
                    i++;
                }
                return list;
            }

            var dictionaryValue = StringDictionaryValueType(type);
            if (dictionaryValue != null)
            {
                Expect(token, JTokenType.Object, type, path);
                var dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), dictionaryValue));
                foreach (var property in ((JObject)token).Properties())
                {
                    dictionary[property.Name] = Read(property.Value, dictionaryValue, null, path + "." + property.Name, warnings);
                }
                return dictionary;
            }

            // These types fail here. FullSerializer picks the concrete type of an interface or
            // abstract member from "$type". It also reads collections other than lists, arrays and
            // string-keyed dictionaries, such as HashSet, through its IEnumerable converter.
            if (type.IsInterface || type.IsAbstract || type.IsPrimitive || typeof(Delegate).IsAssignableFrom(type) ||
                typeof(IEnumerable).IsAssignableFrom(type))
            {
                throw new SerializationFault(path + ": reading " + TypeName(type) + " is not supported");
            }

            Expect(token, JTokenType.Object, type, path);
            var instance = existing != null && type.IsInstanceOfType(existing) && !type.IsValueType
                ? existing
                : CreateInstance(type);
            var members = GetMembers(type);
            foreach (var property in ((JObject)token).Properties())
            {
                var member = members.FirstOrDefault(m => m.Name == property.Name);
                if (member == null)
                {
                    warnings.Add(path + ": " + TypeName(type) + " has no member named \"" + property.Name + "\"");
                    continue;
                }
                member.Set(instance, Read(property.Value, member.Type, null, path + "." + property.Name, warnings));
            }
            return instance;
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                  null, Type.EmptyTypes, null);
            if (constructor != null) return constructor.Invoke(null);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static void Expect(JToken token, JTokenType expected, Type type, string path)
        {
            if (token.Type != expected)
            {
                throw new SerializationFault(path + ": expected " + Describe(expected) + " for " + TypeName(type) +
                                             ", got " + Describe(token.Type) + " " + token.ToString(Formatting.None));
            }
        }

        private static object ReadInteger(JValue token, Type type, string path)
        {
            var raw = token.Value;
            var value = raw is BigInteger ? (BigInteger)raw : new BigInteger(Convert.ToInt64(raw, CultureInfo.InvariantCulture));
            try
            {
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.SByte: return (sbyte)value;
                    case TypeCode.Byte: return (byte)value;
                    case TypeCode.Int16: return (short)value;
                    case TypeCode.UInt16: return (ushort)value;
                    case TypeCode.Int32: return (int)value;
                    case TypeCode.UInt32: return (uint)value;
                    case TypeCode.Int64: return (long)value;
                    default: return (ulong)value;
                }
            }
            catch (OverflowException)
            {
                throw new SerializationFault(path + ": " + value + " is out of range for " + TypeName(type));
            }
        }

        private static object ReadReal(JValue token, Type type, string path)
        {
            var raw = token.Value;
            try
            {
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Single:
                        return raw is BigInteger ? (float)(BigInteger)raw : Convert.ToSingle(raw, CultureInfo.InvariantCulture);
                    case TypeCode.Double:
                        return raw is BigInteger ? (double)(BigInteger)raw : Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                    default:
                        return raw is BigInteger ? (decimal)(BigInteger)raw : Convert.ToDecimal(raw, CultureInfo.InvariantCulture);
                }
            }
            catch (OverflowException)
            {
                throw new SerializationFault(path + ": " + token.ToString(Formatting.None) + " is out of range for " + TypeName(type));
            }
        }

        /// <summary>
        /// For object-typed members: a JSON value becomes its primitive, an object a
        /// Dictionary&lt;string, object&gt;, an array a List&lt;object&gt;.
        /// </summary>
        private static object ToPlainObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (var property in ((JObject)token).Properties()) dictionary[property.Name] = ToPlainObject(property.Value);
                    return dictionary;
                case JTokenType.Array:
                    return ((JArray)token).Select(ToPlainObject).ToList();
                default:
                    var value = token as JValue;
                    return value == null ? null : value.Value;
            }
        }

        private static Type ListElementType(Type type)
        {
            if (!type.IsGenericType) return null;
            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>) ||
                definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) ||
                definition == typeof(IReadOnlyCollection<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static Type StringDictionaryValueType(Type type)
        {
            if (!type.IsGenericType) return null;
            var definition = type.GetGenericTypeDefinition();
            if (definition != typeof(Dictionary<,>) && definition != typeof(IDictionary<,>) &&
                definition != typeof(IReadOnlyDictionary<,>))
            {
                return null;
            }
            var arguments = type.GetGenericArguments();
            return arguments[0] == typeof(string) ? arguments[1] : null;
        }



        private static string Describe(JTokenType type)
        {
            switch (type)
            {
                case JTokenType.Integer: return "an integer";
                case JTokenType.Float: return "a number";
                case JTokenType.String: return "a string";
                case JTokenType.Boolean: return "true/false";
                case JTokenType.Array: return "an array";
                case JTokenType.Object: return "an object";
                case JTokenType.Null: return "null";
                default: return type.ToString();
            }
        }

        private static string TypeName(Type type)
        {
            if (!type.IsGenericType) return type.Name;
            return type.Name.Substring(0, type.Name.IndexOf('`')) + "<" +
                   string.Join(", ", type.GetGenericArguments().Select(TypeName)) + ">";
        }
    }
}
