// Stands in for the maker's in-house copy of LitJson (TBE.LitJson): JsonMapper between JSON text and
// objects (public fields and [JsonInclude] fields, named by [JsonAlias]; enums as numbers; DateTime as
// ISO text; lists, arrays and string-keyed dictionaries; JSON objects read into `object` become
// Dictionary<string, object>). The LitJson package has no such attributes, so this is a small one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace TBE.LitJson
{
    [AttributeUsage(AttributeTargets.Field)]
    public class JsonAliasAttribute : Attribute
    {
        public readonly string Alias;

        public JsonAliasAttribute(string alias)
        {
            Alias = alias;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class JsonIncludeAttribute : Attribute
    {
    }

    public class JsonException : Exception
    {
        public JsonException(string message) : base(message)
        {
        }
    }

    public static class JsonMapper
    {
        public static string ToJson(object obj)
        {
            var json = new StringBuilder();
            JsonCore.Write(json, obj);
            return json.ToString();
        }

        public static T ToObject<T>(string json)
        {
            return (T)JsonCore.Convert(JsonCore.Parse(json), typeof(T));
        }
    }

    internal static class JsonCore
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static IEnumerable<KeyValuePair<string, FieldInfo>> Fields(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsPublic || field.IsDefined(typeof(JsonIncludeAttribute), true))
                {
                    var alias = field.GetCustomAttribute<JsonAliasAttribute>();
                    yield return new KeyValuePair<string, FieldInfo>(alias != null ? alias.Alias : field.Name, field);
                }
            }
        }

        internal static void Write(StringBuilder json, object value)
        {
            if (value == null)
            {
                json.Append("null");
            }
            else if (value is string || value is char || value is DateTime)
            {
                WriteString(json, value is DateTime date ? date.ToString("o", Inv) : value.ToString());
            }
            else if (value is bool)
            {
                json.Append((bool)value ? "true" : "false");
            }
            else if (value is Enum)
            {
                json.Append(System.Convert.ToInt64(value, Inv));
            }
            else if (value is float || value is double || value is decimal)
            {
                json.Append(System.Convert.ToDouble(value, Inv).ToString("R", Inv));
            }
            else if (value.GetType().IsPrimitive)
            {
                json.Append(((IFormattable)value).ToString(null, Inv));
            }
            else if (value is IDictionary dictionary)
            {
                json.Append('{');
                string separator = "";
                foreach (DictionaryEntry entry in dictionary)
                {
                    json.Append(separator);
                    WriteString(json, System.Convert.ToString(entry.Key, Inv));
                    json.Append(':');
                    Write(json, entry.Value);
                    separator = ",";
                }
                json.Append('}');
            }
            else if (value is IEnumerable list)
            {
                json.Append('[');
                string separator = "";
                foreach (object item in list)
                {
                    json.Append(separator);
                    Write(json, item);
                    separator = ",";
                }
                json.Append(']');
            }
            else
            {
                json.Append('{');
                string separator = "";
                foreach (KeyValuePair<string, FieldInfo> field in Fields(value.GetType()))
                {
                    json.Append(separator);
                    WriteString(json, field.Key);
                    json.Append(':');
                    Write(json, field.Value.GetValue(value));
                    separator = ",";
                }
                json.Append('}');
            }
        }

        private static void WriteString(StringBuilder json, string text)
        {
            json.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': json.Append("\\\""); break;
                    case '\\': json.Append("\\\\"); break;
                    case '\n': json.Append("\\n"); break;
                    case '\r': json.Append("\\r"); break;
                    case '\t': json.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            json.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            json.Append(c);
                        }
                        break;
                }
            }
            json.Append('"');
        }

        /// <summary>Reads JSON text into Dictionary&lt;string, object&gt;, List&lt;object&gt;, string,
        /// bool, int, long, double or null.</summary>
        internal static object Parse(string text)
        {
            if (text == null)
            {
                throw new JsonException("No JSON text");
            }
            int at = 0;
            object value = ReadValue(text, ref at);
            SkipSpace(text, ref at);
            if (at != text.Length)
            {
                throw new JsonException("Unexpected text at " + at);
            }
            return value;
        }

        private static void SkipSpace(string text, ref int at)
        {
            while (at < text.Length && char.IsWhiteSpace(text[at]))
            {
                at++;
            }
        }

        private static char Expect(string text, ref int at, string allowed)
        {
            SkipSpace(text, ref at);
            if (at >= text.Length || allowed.IndexOf(text[at]) < 0)
            {
                throw new JsonException("Expected one of " + allowed + " at " + at);
            }
            return text[at++];
        }

        private static object ReadValue(string text, ref int at)
        {
            SkipSpace(text, ref at);
            if (at >= text.Length)
            {
                throw new JsonException("Unexpected end of JSON");
            }
            char c = text[at];
            if (c == '{')
            {
                at++;
                var obj = new Dictionary<string, object>();
                SkipSpace(text, ref at);
                if (at < text.Length && text[at] == '}')
                {
                    at++;
                    return obj;
                }
                do
                {
                    Expect(text, ref at, "\"");
                    string key = ReadString(text, ref at);
                    Expect(text, ref at, ":");
                    obj[key] = ReadValue(text, ref at);
                }
                while (Expect(text, ref at, ",}") == ',');
                return obj;
            }
            if (c == '[')
            {
                at++;
                var list = new List<object>();
                SkipSpace(text, ref at);
                if (at < text.Length && text[at] == ']')
                {
                    at++;
                    return list;
                }
                do
                {
                    list.Add(ReadValue(text, ref at));
                }
                while (Expect(text, ref at, ",]") == ',');
                return list;
            }
            if (c == '"')
            {
                at++;
                return ReadString(text, ref at);
            }
            int start = at;
            while (at < text.Length && (char.IsLetterOrDigit(text[at]) || text[at] == '-' || text[at] == '+' || text[at] == '.'))
            {
                at++;
            }
            string word = text.Substring(start, at - start);
            switch (word)
            {
                case "true": return true;
                case "false": return false;
                case "null": return null;
            }
            long whole;
            double real;
            if (long.TryParse(word, NumberStyles.AllowLeadingSign, Inv, out whole))
            {
                return whole >= int.MinValue && whole <= int.MaxValue ? (object)(int)whole : whole;
            }
            if (double.TryParse(word, NumberStyles.Float, Inv, out real))
            {
                return real;
            }
            throw new JsonException("Invalid token '" + word + "' at " + start);
        }

        private static string ReadString(string text, ref int at)
        {
            var result = new StringBuilder();
            while (true)
            {
                if (at >= text.Length)
                {
                    throw new JsonException("Unterminated string");
                }
                char c = text[at++];
                if (c == '"')
                {
                    return result.ToString();
                }
                if (c != '\\')
                {
                    result.Append(c);
                    continue;
                }
                if (at >= text.Length)
                {
                    throw new JsonException("Unterminated string");
                }
                char escaped = text[at++];
                switch (escaped)
                {
                    case 'n': result.Append('\n'); break;
                    case 'r': result.Append('\r'); break;
                    case 't': result.Append('\t'); break;
                    case 'b': result.Append('\b'); break;
                    case 'f': result.Append('\f'); break;
                    case 'u':
                        if (at + 4 > text.Length)
                        {
                            throw new JsonException("Bad unicode escape");
                        }
                        result.Append((char)int.Parse(text.Substring(at, 4), NumberStyles.HexNumber, Inv));
                        at += 4;
                        break;
                    default: result.Append(escaped); break;
                }
            }
        }

        /// <summary>Turns a parsed value into an instance of the type.</summary>
        internal static object Convert(object value, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                if (type.IsValueType && underlying == null)
                {
                    throw new JsonException("Can't assign null to " + type);
                }
                return null;
            }
            type = underlying ?? type;
            try
            {
                if (type == typeof(object) || type.IsInstanceOfType(value) && !(value is IList || value is IDictionary))
                {
                    return value;
                }
                if (type.IsEnum)
                {
                    return Enum.ToObject(type, System.Convert.ToInt64(value, Inv));
                }
                if (type == typeof(DateTime))
                {
                    return DateTime.Parse((string)value, Inv, DateTimeStyles.RoundtripKind);
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    if (value is string || value is bool != (type == typeof(bool)))
                    {
                        throw new JsonException("Can't assign " + value + " to " + type);
                    }
                    return System.Convert.ChangeType(value, type, Inv);
                }
                if (type.IsArray)
                {
                    var items = (List<object>)value;
                    Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(Convert(items[i], type.GetElementType()), i);
                    }
                    return array;
                }
                object instance = Activator.CreateInstance(type, true);
                if (instance is IDictionary dictionary)
                {
                    Type[] args = type.GetGenericArguments();
                    foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
                    {
                        dictionary[Convert(pair.Key, args[0])] = Convert(pair.Value, args[1]);
                    }
                }
                else if (instance is IList list)
                {
                    Type itemType = type.GetGenericArguments()[0];
                    foreach (object item in (List<object>)value)
                    {
                        list.Add(Convert(item, itemType));
                    }
                }
                else
                {
                    var members = (Dictionary<string, object>)value;
                    foreach (KeyValuePair<string, FieldInfo> field in Fields(type))
                    {
                        object member;
                        if (members.TryGetValue(field.Key, out member) || members.TryGetValue(field.Value.Name, out member))
                        {
                            field.Value.SetValue(instance, Convert(member, field.Value.FieldType));
                        }
                    }
                }
                return instance;
            }
            catch (Exception e) when (!(e is JsonException))
            {
                throw new JsonException("Can't read " + type + ": " + e.Message);
            }
        }
    }
}
