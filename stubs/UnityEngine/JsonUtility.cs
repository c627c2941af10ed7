// Stand-in for UnityEngine.JsonUtility: JSON to and from the fields Unity serializes (public or
// [SerializeField]; [Serializable] classes and structs, arrays, List<T>, enums as numbers; no
// dictionaries, properties or object references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var o = Ser.New(type);
            Read(Parse(json), o);
            return o;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json)) Read(Parse(json), objectToOverwrite);
        }

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        static object Parse(string json)
        {
            int i = 0;
            var v = new Parser(json).Value(ref i);
            if (!(v is Dictionary<string, object>)) throw new ArgumentException("JSON must represent an object type.");
            return v;
        }

        static void Read(object node, object target)
        {
            if (!(node is Dictionary<string, object> d)) return;
            foreach (var f in Ser.Fields(target.GetType()))
            {
                if (d.TryGetValue(f.Name, out var value) && !typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(target, Convert(value, f.FieldType, f.GetValue(target)));
            }
        }

        static object Convert(object node, Type t, object current)
        {
            if (t == typeof(string)) return node as string ?? current;
            if (t.IsEnum) return node is Num n ? Enum.ToObject(t, long.Parse(n.text, Inv)) : current;
            if (t == typeof(bool)) return node is bool b ? b : current;
            if (t.IsPrimitive)
            {
                if (!(node is Num num)) return current;
                return t == typeof(float) || t == typeof(double) ? System.Convert.ChangeType(double.Parse(num.text, Inv), t, Inv)
                    : System.Convert.ChangeType(decimal.Parse(num.text, NumberStyles.Float, Inv), t, Inv);
            }
            if (t.IsArray || Ser.IsList(t))
            {
                if (!(node is List<object> items)) return current;
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (var item in items) list.Add(Convert(item, e, e.IsValueType ? Activator.CreateInstance(e) : null));
                if (!t.IsArray) return list;
                var a = Array.CreateInstance(e, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            if (!(node is Dictionary<string, object>)) return current;
            var o = current ?? Ser.New(t);
            Read(node, o);
            return o;
        }

        static void WriteObject(StringBuilder sb, object o, bool pretty, int indent)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in Ser.Fields(o.GetType()))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                if (!first) sb.Append(',');
                first = false;
                Line(sb, pretty, indent + 1);
                Str(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(o), f.FieldType, pretty, indent + 1);
            }
            if (!first) Line(sb, pretty, indent);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int indent)
        {
            if (t == typeof(string)) Str(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t.IsEnum) sb.Append(System.Convert.ToInt64(v, Inv).ToString(Inv));
            else if (t == typeof(float)) sb.Append(((float)v).ToString("R", Inv));
            else if (t == typeof(double)) sb.Append(((double)v).ToString("R", Inv));
            else if (t.IsPrimitive) sb.Append(System.Convert.ToString(v, Inv));
            else if (t.IsArray || Ser.IsList(t))
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                int n = 0;
                foreach (var item in (IEnumerable)v ?? new object[0])
                {
                    if (n++ > 0) sb.Append(',');
                    Line(sb, pretty, indent + 1);
                    WriteValue(sb, item, e, pretty, indent + 1);
                }
                if (n > 0) Line(sb, pretty, indent);
                sb.Append(']');
            }
            else WriteObject(sb, v ?? Ser.New(t), pretty, indent);
        }

        static void Line(StringBuilder sb, bool pretty, int indent)
        {
            if (pretty) sb.Append('\n').Append(' ', indent * 4);
        }

        static void Str(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        sealed class Num
        {
            public string text;
        }

        /// <summary>JSON to dictionaries, lists, strings, bools and numbers (kept as their text).</summary>
        sealed class Parser
        {
            readonly string s;

            public Parser(string s) { this.s = s; }

            void Skip(ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

            Exception Error(int i) { return new ArgumentException("JSON parse error at position " + i + "."); }

            public object Value(ref int i)
            {
                Skip(ref i);
                if (i >= s.Length) throw Error(i);
                char c = s[i];
                if (c == '{')
                {
                    var d = new Dictionary<string, object>();
                    i++;
                    Skip(ref i);
                    if (s[i] == '}') { i++; return d; }
                    while (true)
                    {
                        Skip(ref i);
                        var key = Text(ref i);
                        Skip(ref i);
                        if (s[i++] != ':') throw Error(i);
                        d[key] = Value(ref i);
                        Skip(ref i);
                        if (s[i] == ',') { i++; continue; }
                        if (s[i++] == '}') return d;
                        throw Error(i);
                    }
                }
                if (c == '[')
                {
                    var l = new List<object>();
                    i++;
                    Skip(ref i);
                    if (s[i] == ']') { i++; return l; }
                    while (true)
                    {
                        l.Add(Value(ref i));
                        Skip(ref i);
                        if (s[i] == ',') { i++; continue; }
                        if (s[i++] == ']') return l;
                        throw Error(i);
                    }
                }
                if (c == '"') return Text(ref i);
                foreach (var word in new[] { "true", "false", "null" })
                {
                    if (string.CompareOrdinal(s, i, word, 0, word.Length) == 0)
                    {
                        i += word.Length;
                        return word == "null" ? null : (object)(word == "true");
                    }
                }
                int start = i;
                while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0) i++;
                if (i == start) throw Error(i);
                return new Num { text = s.Substring(start, i - start) };
            }

            string Text(ref int i)
            {
                if (s[i] != '"') throw Error(i);
                var sb = new StringBuilder();
                for (i++; s[i] != '"'; i++)
                {
                    if (s[i] != '\\') { sb.Append(s[i]); continue; }
                    char e = s[++i];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u': sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 4; break;
                        default: sb.Append(e); break;
                    }
                }
                i++;
                return sb.ToString();
            }
        }
    }
}
