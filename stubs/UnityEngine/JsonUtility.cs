// Stand-in for UnityEngine.JsonUtility: JSON into the fields Unity serializes (public or
// [SerializeField]; [Serializable] classes and structs, arrays, List<T>, enums as numbers; no
// dictionaries, properties or object references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Offers only FromJsonOverwrite; Unity's JsonUtility also has FromJson and ToJson.
    /// </summary>
    public static class JsonUtility
    {
        static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                Read(document.RootElement, objectToOverwrite);
            }
        }

        static void Read(JsonElement node, object target)
        {
            foreach (FieldInfo field in Serialization.Fields(target.GetType()))
            {
                JsonElement value;
                if (node.TryGetProperty(field.Name, out value) && !typeof(Object).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(target, Convert(value, field.FieldType, field.GetValue(target)));
                }
            }
        }

        static object Convert(JsonElement node, Type type, object current)
        {
            if (type == typeof(string))
            {
                return node.ValueKind == JsonValueKind.String ? node.GetString() : current;
            }
            if (type.IsEnum)
            {
                return node.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, node.GetInt64()) : current;
            }
            if (type == typeof(bool))
            {
                return node.ValueKind == JsonValueKind.True || node.ValueKind == JsonValueKind.False ? node.GetBoolean() : current;
            }
            if (type.IsPrimitive)
            {
                if (node.ValueKind != JsonValueKind.Number)
                {
                    return current;
                }
                if (type == typeof(float) || type == typeof(double))
                {
                    return System.Convert.ChangeType(node.GetDouble(), type, InvariantCulture);
                }
                return System.Convert.ChangeType(node.GetDecimal(), type, InvariantCulture);
            }
            Type elementType = Serialization.Element(type);
            if (elementType != null)
            {
                if (node.ValueKind != JsonValueKind.Array)
                {
                    return current;
                }
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (JsonElement item in node.EnumerateArray())
                {
                    list.Add(Convert(item, elementType, elementType.IsValueType ? Activator.CreateInstance(elementType) : null));
                }
                if (!type.IsArray)
                {
                    return list;
                }
                Array array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (node.ValueKind != JsonValueKind.Object)
            {
                return current;
            }
            object value = current ?? Serialization.New(type);
            Read(node, value);
            return value;
        }
    }
}
