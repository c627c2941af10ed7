// Stands in for the maker's in-house copy of LitJson (MIVEFEN.LitJson): the same mapper as
// TBE.LitJson, and JsonData for reading JSON text without a type.
using System;
using System.Collections.Generic;
using System.Globalization;
using TBE.LitJson;

namespace MIVEFEN.LitJson
{
    public static class JsonMapper
    {
        public static string ToJson(object obj)
        {
            return TBE.LitJson.JsonMapper.ToJson(obj);
        }

        public static T ToObject<T>(string json)
        {
            return TBE.LitJson.JsonMapper.ToObject<T>(json);
        }

        public static JsonData ToObject(string json)
        {
            return new JsonData(JsonCore.Parse(json));
        }
    }

    public class JsonData
    {
        private readonly object value;

        internal JsonData(object value)
        {
            this.value = value;
        }

        private Dictionary<string, object> Object
        {
            get
            {
                var obj = value as Dictionary<string, object>;
                if (obj == null)
                {
                    throw new InvalidOperationException("JsonData is not an object");
                }
                return obj;
            }
        }

        public ICollection<string> Keys
        {
            get { return Object.Keys; }
        }

        public JsonData this[string key]
        {
            get { return new JsonData(Object[key]); }
        }

        /// <summary>A string gives its text; other values give their JSON.</summary>
        public override string ToString()
        {
            if (value is string text)
            {
                return text;
            }
            return value is IFormattable number ? number.ToString(null, CultureInfo.InvariantCulture) : TBE.LitJson.JsonMapper.ToJson(value);
        }
    }
}
