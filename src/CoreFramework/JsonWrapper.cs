using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace CoreFramework.Json
{
    /// <summary>
    /// Reads and writes JSON as plain objects: a JSON object is a Dictionary&lt;string, object&gt;,
    /// an array a List&lt;object&gt;, a string a string, true/false a bool and null is null. A
    /// number without a fraction or exponent is a long (a double if it does not fit), any other
    /// number a double; the As* converters turn any of these into the type asked for.
    ///
    /// Writing accepts dictionaries, lists and arrays, strings, numbers, bools, null, enums (written
    /// as their names) and ISerializables (written as what they serialise to).
    ///
    /// The converters are extension methods on object, and the dictionary accessors extension
    /// methods on Dictionary&lt;string, object&gt;; both can also be called statically.
    /// </summary>
    public static class JsonWrapper
    {
        #region Parsing
        /// <summary>
        /// Parses JSON text. Logs an error and returns null when the text is not valid JSON.
        /// </summary>
        public static object Parse(string json)
        {
            if (json == null)
            {
                Debug.LogError("JsonWrapper: cannot parse null text");
                return null;
            }

            try
            {
                return ParseText(json);
            }
            catch (FormatException exception)
            {
                Debug.LogErrorFormat("JsonWrapper: invalid JSON - {0}", exception.Message);
                return null;
            }
        }

        public static object ParseJsonFromTextAsset(TextAsset textAsset)
        {
            if (textAsset == null)
            {
                Debug.LogError("JsonWrapper: cannot parse a null TextAsset");
                return null;
            }

            return Parse(textAsset.text);
        }

        /// <summary>
        /// Reads a JSON object from a file under the persistent data folder, written plain or
        /// encrypted by JsonFileUtils.SaveDataToJsonFile. A missing, unreadable or invalid file is
        /// logged as an error and read as an empty object.
        /// </summary>
        public static Dictionary<string, object> ParseJsonFile(string path, bool encrypted)
        {
            string absolutePath = FileSystem.GetAbsolutePath(path, FileSystem.Location.Persistent);

            string text = null;
            try
            {
                text = JsonFileUtils.ReadJsonText(absolutePath, encrypted);
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("JsonWrapper: failed to read '{0}' - {1}", absolutePath, exception.Message);
            }

            Dictionary<string, object> root = null;
            if (text != null)
            {
                root = Parse(text) as Dictionary<string, object>;
                if (root == null)
                {
                    Debug.LogErrorFormat("JsonWrapper: '{0}' does not hold a JSON object", absolutePath);
                }
            }

            return root ?? new Dictionary<string, object>();
        }
        #endregion

        #region Writing
        public static string Serialize(object data)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer, data);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// An array of the given length, filled by the caller and written as a JSON array.
        /// </summary>
        public static object[] CreateJsonArray(int length)
        {
            return new object[length];
        }

        public static object SerializeListOfSerializables<T>(IEnumerable<T> items) where T : ISerializable
        {
            List<object> list = new List<object>();
            if (items != null)
            {
                foreach (T item in items)
                {
                    list.Add(item != null ? item.Serialize() : null);
                }
            }
            return list;
        }

        public static object SerializeListOfTypes<T>(IEnumerable<T> items)
        {
            List<object> list = new List<object>();
            if (items != null)
            {
                foreach (T item in items)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        public static object SerializeArrayOfTypes<T>(T[] items)
        {
            return SerializeListOfTypes<T>(items);
        }
        #endregion

        #region Dictionary Access
        /// <summary>
        /// The value under the key, or null when the key is missing.
        /// </summary>
        public static object GetValue(this Dictionary<string, object> dictionary, string key)
        {
            return DictionaryUtils.GetValueOrDefault(dictionary, key);
        }

        /// <summary>
        /// The value under a required key. A missing key is logged as an error and gives null.
        /// </summary>
        public static object GetValueOrAssert(this Dictionary<string, object> dictionary, string key)
        {
            return DictionaryUtils.GetValueOrAssert(dictionary, key);
        }

        /// <summary>
        /// The value under the key, or defaultValue when the key is missing.
        /// </summary>
        public static object GetValueOrDefault(this Dictionary<string, object> dictionary, string key, object defaultValue)
        {
            return DictionaryUtils.GetValueOrDefault(dictionary, key, defaultValue);
        }
        #endregion

        #region Converters
        /// <summary>
        /// A JSON object as a dictionary (the same instance when it already is one). Null gives
        /// null; anything else is logged as an error and gives null.
        /// </summary>
        public static Dictionary<string, object> AsDictionary(this object data)
        {
            if (data == null)
            {
                return null;
            }

            Dictionary<string, object> dictionary = data as Dictionary<string, object>;
            if (dictionary != null)
            {
                return dictionary;
            }

            IDictionary otherDictionary = data as IDictionary;
            if (otherDictionary != null)
            {
                dictionary = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in otherDictionary)
                {
                    dictionary[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = entry.Value;
                }
                return dictionary;
            }

            Debug.LogErrorFormat("JsonWrapper: '{0}' is not a JSON object", data.GetType().Name);
            return null;
        }

        /// <summary>
        /// A JSON object as a new dictionary whose keys and values are converted to K and V.
        /// </summary>
        public static Dictionary<K, V> AsDictionary<K, V>(this object data)
        {
            Dictionary<string, object> source = AsDictionary(data);
            if (source == null)
            {
                return null;
            }

            Dictionary<K, V> result = new Dictionary<K, V>();
            foreach (KeyValuePair<string, object> pair in source)
            {
                result[ConvertTo<K>(pair.Key)] = ConvertTo<V>(pair.Value);
            }
            return result;
        }

        public static int AsInt(this object data)
        {
            if (data is int)
            {
                return (int)data;
            }
            return (int)ToNumber(data, "int", NumberKind.Integer);
        }

        public static long AsLong(this object data)
        {
            if (data is long)
            {
                return (long)data;
            }
            return (long)ToNumber(data, "long", NumberKind.Long);
        }

        public static float AsFloat(this object data)
        {
            if (data is float)
            {
                return (float)data;
            }
            return (float)ToNumber(data, "float", NumberKind.Real);
        }

        /// <summary>
        /// A bool, the text "true"/"false" (any case), or a number (non-zero is true). Anything
        /// else is logged as an error and gives false.
        /// </summary>
        public static bool AsBool(this object data)
        {
            if (data is bool)
            {
                return (bool)data;
            }

            string text = data as string;
            bool parsed;
            if (text != null && bool.TryParse(text.Trim(), out parsed))
            {
                return parsed;
            }

            if (IsNumber(data))
            {
                return Convert.ToDouble(data, CultureInfo.InvariantCulture) != 0.0;
            }

            Debug.LogErrorFormat("JsonWrapper: '{0}' is not a bool", data);
            return false;
        }

        /// <summary>
        /// A string as is; null stays null; numbers and other values as their invariant text.
        /// </summary>
        public static string AsString(this object data)
        {
            if (data == null)
            {
                return null;
            }

            string text = data as string;
            if (text != null)
            {
                return text;
            }

            if (data is float)
            {
                return ((float)data).ToString("R", CultureInfo.InvariantCulture);
            }
            if (data is double)
            {
                return ((double)data).ToString("R", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(data, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An enum from its name (any case), its number, or a value already of that enum. Anything
        /// else is logged as an error and gives default(T).
        /// </summary>
        public static T AsEnum<T>(this object data) where T : struct
        {
            return (T)ToEnum(data, typeof(T));
        }

        public static List<T> AsEnumList<T>(this object data) where T : struct
        {
            List<T> result = new List<T>();
            IList list = AsIList(data);
            if (list != null)
            {
                foreach (object item in list)
                {
                    result.Add(AsEnum<T>(item));
                }
            }
            return result;
        }

        public static List<T> AsList<T>(this object data)
        {
            List<T> result = new List<T>();
            IList list = AsIList(data);
            if (list != null)
            {
                foreach (object item in list)
                {
                    result.Add(ConvertTo<T>(item));
                }
            }
            return result;
        }

        public static T[] AsArray<T>(this object data)
        {
            return AsList<T>(data).ToArray();
        }

        /// <summary>
        /// A colour from "#RRGGBB" or "#RRGGBBAA" text, an object with r, g, b (and a) keys, or an
        /// array [r, g, b(, a)]. Components above 1 are read on the 0-255 scale.
        /// </summary>
        public static Color AsColor(this object data)
        {
            string text = data as string;
            if (text != null)
            {
                return ParseHexColour(text);
            }

            float[] components = ReadComponents(data, new[] { "r", "g", "b", "a" });
            if (components == null)
            {
                Debug.LogErrorFormat("JsonWrapper: '{0}' is not a colour", data);
                return Color.white;
            }

            bool byteScale = components[0] > 1f || components[1] > 1f || components[2] > 1f || components[3] > 1f;
            float scale = byteScale ? 1f / 255f : 1f;
            float alpha = float.IsNaN(components[3]) ? 1f : components[3] * scale;
            return new Color(components[0] * scale, components[1] * scale, components[2] * scale, alpha);
        }

        /// <summary>
        /// A vector from an object with x and y keys, or an array [x, y].
        /// </summary>
        public static Vector2 AsVector2(this object data)
        {
            float[] components = ReadComponents(data, new[] { "x", "y" });
            if (components != null)
            {
                return new Vector2(components[0], components[1]);
            }

            Debug.LogErrorFormat("JsonWrapper: '{0}' is not a Vector2", data);
            return Vector2.zero;
        }

        /// <summary>
        /// A new T filled by its Deserialize. Null data gives default(T).
        /// </summary>
        public static T AsSerializable<T>(this object data) where T : ISerializable, new()
        {
            if (data == null)
            {
                return default(T);
            }

            T item = new T();
            item.Deserialize(data);
            return item;
        }

        public static List<T> AsListOfSerializables<T>(this object data) where T : ISerializable, new()
        {
            List<T> result = new List<T>();
            IList list = AsIList(data);
            if (list != null)
            {
                foreach (object item in list)
                {
                    result.Add(AsSerializable<T>(item));
                }
            }
            return result;
        }

        public static T[] AsArrayOfSerializables<T>(this object data) where T : ISerializable, new()
        {
            return AsListOfSerializables<T>(data).ToArray();
        }
        #endregion

        #region Private Conversion
        private enum NumberKind
        {
            Integer,
            Long,
            Real
        }

        private static IList AsIList(object data)
        {
            if (data == null)
            {
                return null;
            }

            IList list = data as IList;
            if (list == null || data is string)
            {
                Debug.LogErrorFormat("JsonWrapper: '{0}' is not a JSON array", data.GetType().Name);
                return null;
            }
            return list;
        }

        private static bool IsNumber(object data)
        {
            return data is long || data is int || data is double || data is float || data is decimal
                || data is short || data is byte || data is sbyte || data is ushort || data is uint || data is ulong;
        }

        /// <summary>
        /// Numbers, numeric text and bools as a number of the kind asked for: whole kinds drop the
        /// fraction. Anything else is logged as an error and gives 0.
        /// </summary>
        private static object ToNumber(object data, string typeName, NumberKind kind)
        {
            try
            {
                if (data is bool)
                {
                    data = (bool)data ? 1L : 0L;
                }
                else if (data is Enum)
                {
                    data = Convert.ToInt64(data, CultureInfo.InvariantCulture);
                }

                string text = data as string;
                if (text != null)
                {
                    double parsed;
                    if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                    {
                        throw new FormatException();
                    }
                    data = parsed;
                }

                if (IsNumber(data))
                {
                    if (kind == NumberKind.Real)
                    {
                        return Convert.ToSingle(data, CultureInfo.InvariantCulture);
                    }

                    object whole = data;
                    if (data is double || data is float || data is decimal)
                    {
                        whole = Math.Truncate(Convert.ToDouble(data, CultureInfo.InvariantCulture));
                    }
                    if (kind == NumberKind.Integer)
                    {
                        return Convert.ToInt32(whole, CultureInfo.InvariantCulture);
                    }
                    return Convert.ToInt64(whole, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                // Reported below.
            }

            Debug.LogErrorFormat("JsonWrapper: '{0}' is not a valid {1}", data, typeName);
            switch (kind)
            {
                case NumberKind.Integer:
                    return 0;
                case NumberKind.Long:
                    return 0L;
                default:
                    return 0f;
            }
        }

        private static object ToEnum(object data, Type enumType)
        {
            if (data != null && data.GetType() == enumType)
            {
                return data;
            }

            string text = data as string;
            if (text != null)
            {
                object parsed;
                if (Enum.TryParse(enumType, text.Trim(), true, out parsed))
                {
                    return parsed;
                }
            }
            else if (data is Enum || IsNumber(data))
            {
                return Enum.ToObject(enumType, Convert.ToInt64(data, CultureInfo.InvariantCulture));
            }

            Debug.LogErrorFormat("JsonWrapper: '{0}' is not a value of {1}", data, enumType.Name);
            return Activator.CreateInstance(enumType);
        }

        /// <summary>
        /// Converts one parsed value to T: int, float, bool and string by the As* converters, any
        /// other type by Convert.ChangeType.
        /// </summary>
        private static T ConvertTo<T>(object data)
        {
            Type type = typeof(T);

            if (data is T)
            {
                return (T)data;
            }
            if (type == typeof(int))
            {
                return (T)(object)AsInt(data);
            }
            if (type == typeof(float))
            {
                return (T)(object)AsFloat(data);
            }
            if (type == typeof(bool))
            {
                return (T)(object)AsBool(data);
            }
            if (type == typeof(string))
            {
                return (T)(object)AsString(data);
            }
            if (data == null)
            {
                return default(T);
            }

            try
            {
                return (T)Convert.ChangeType(data, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                Debug.LogErrorFormat("JsonWrapper: '{0}' cannot be read as {1}", data, type.Name);
                return default(T);
            }
        }

        private static float[] ReadComponents(object data, string[] keys)
        {
            float[] components = new float[keys.Length];

            Dictionary<string, object> dictionary = data as Dictionary<string, object>;
            if (dictionary != null)
            {
                for (int i = 0; i < keys.Length; ++i)
                {
                    object value = null;
                    foreach (KeyValuePair<string, object> pair in dictionary)
                    {
                        if (string.Equals(pair.Key, keys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            value = pair.Value;
                            break;
                        }
                    }

                    if (value == null)
                    {
                        if (i < 3 && keys.Length == 4 || keys.Length == 2)
                        {
                            return null;
                        }
                        components[i] = float.NaN;
                    }
                    else
                    {
                        components[i] = AsFloat(value);
                    }
                }
                return components;
            }

            IList list = data as IList;
            if (list != null && !(data is string))
            {
                int required = keys.Length == 4 ? 3 : keys.Length;
                if (list.Count < required)
                {
                    return null;
                }
                for (int i = 0; i < keys.Length; ++i)
                {
                    components[i] = i < list.Count ? AsFloat(list[i]) : float.NaN;
                }
                return components;
            }

            return null;
        }

        private static Color ParseHexColour(string text)
        {
            string hex = text.Trim().TrimStart('#');
            uint value;
            if ((hex.Length == 6 || hex.Length == 8)
                && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                if (hex.Length == 6)
                {
                    value = (value << 8) | 0xFF;
                }
                return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f,
                    ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
            }

            Debug.LogErrorFormat("JsonWrapper: '{0}' is not a colour", text);
            return Color.white;
        }
        #endregion

        #region Reading and writing
        /// <summary>
        /// JSON text as plain objects, read with System.Text.Json. A byte order mark left at the
        /// start of a text file is skipped.
        /// </summary>
        private static object ParseText(string text)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text.TrimStart('\uFEFF')))
                {
                    return ToPlain(document.RootElement);
                }
            }
            catch (JsonException exception)
            {
                throw new FormatException(exception.Message, exception);
            }
        }

        private static object ToPlain(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // A repeated key keeps the last value.
                        dictionary[property.Name] = ToPlain(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    string raw = element.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out integer))
                    {
                        return integer;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is string || value is Enum || value is char)
            {
                writer.WriteStringValue(value.ToString());
            }
            else if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (value is float || value is double)
            {
                double real = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // JSON has no NaN or infinity.
                if (double.IsNaN(real) || double.IsInfinity(real))
                {
                    writer.WriteNumberValue(0);
                }
                else if (value is float)
                {
                    writer.WriteNumberValue((float)value);
                }
                else
                {
                    writer.WriteNumberValue(real);
                }
            }
            else if (value is ulong)
            {
                writer.WriteNumberValue((ulong)value);
            }
            else if (value is decimal)
            {
                writer.WriteNumberValue((decimal)value);
            }
            else if (IsNumber(value))
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is ISerializable)
            {
                Write(writer, ((ISerializable)value).Serialize());
            }
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value)
                {
                    Write(writer, item);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
        #endregion
    }
}
