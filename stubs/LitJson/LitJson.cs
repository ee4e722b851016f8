// Stand-in for LitJson (JsonData, JsonMapper, JsonType), handing parsing and mapping on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }

    public class JsonData : IEnumerable
    {
        private JsonType type;
        private object value;
        private List<JsonData> list;
        private OrderedDictionary<string, JsonData> dict;

        public JsonData()
        {
        }

        public JsonData(string value)
        {
            type = JsonType.String;
            this.value = value;
        }

        public bool IsObject { get { return type == JsonType.Object; } }

        public int Count
        {
            get
            {
                if (type == JsonType.Array)
                {
                    return list.Count;
                }
                if (type == JsonType.Object)
                {
                    return dict.Count;
                }
                throw new InvalidOperationException("Instance of JsonData is not a collection");
            }
        }

        public ICollection<string> Keys
        {
            get { return AsObject().Keys; }
        }

        public JsonData this[string key]
        {
            get
            {
                JsonData item;
                AsObject().TryGetValue(key, out item);
                // A missing key gives null in this stub. LitJson throws instead, because it reads
                // through a dictionary indexer.
                return item;
            }
            set
            {
                AsObject()[key] = value;
            }
        }

        public JsonData this[int index]
        {
            get
            {
                if (type == JsonType.Object)
                {
                    return dict.GetAt(index).Value;
                }
                return AsArray()[index];
            }
            set
            {
                if (type == JsonType.Object)
                {
                    dict.SetAt(index, value);
                    return;
                }
                AsArray()[index] = value;
            }
        }

        public IEnumerator GetEnumerator()
        {
            if (type == JsonType.Object)
            {
                return dict.Values.GetEnumerator();
            }
            return AsArray().GetEnumerator();
        }

        public override string ToString()
        {
            switch (type)
            {
                case JsonType.String:
                    return (string)value;
                case JsonType.Int:
                case JsonType.Long:
                case JsonType.Double:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                case JsonType.Boolean:
                    return (bool)value ? "True" : "False";
                case JsonType.Object:
                case JsonType.Array:
                    // Objects and arrays give their JSON text here. LitJson's ToString gives the
                    // fixed words "JsonData object" or "JsonData array" instead.
                    return ToJson();
                default:
                    return "";
            }
        }

        public string ToJson()
        {
            return ToToken().ToString(Formatting.None);
        }

        /// <summary>
        /// Only strings convert implicitly in this stub. LitJson also converts int, long, double
        /// and bool to JsonData.
        /// </summary>
        public static implicit operator JsonData(string data) { return new JsonData(data); }

        private OrderedDictionary<string, JsonData> AsObject()
        {
            if (type == JsonType.None)
            {
                type = JsonType.Object;
                dict = new OrderedDictionary<string, JsonData>();
            }
            if (type != JsonType.Object)
            {
                throw new InvalidOperationException("Instance of JsonData is not a dictionary");
            }
            return dict;
        }

        private List<JsonData> AsArray()
        {
            if (type == JsonType.None)
            {
                type = JsonType.Array;
                list = new List<JsonData>();
            }
            if (type != JsonType.Array)
            {
                throw new InvalidOperationException("Instance of JsonData is not a list");
            }
            return list;
        }

        internal static JsonData FromToken(JToken token)
        {
            JsonData data = new JsonData();
            switch (token.Type)
            {
                case JTokenType.Object:
                    data.AsObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        data.dict[property.Name] = property.Value.Type == JTokenType.Null ? null : FromToken(property.Value);
                    }
                    break;
                case JTokenType.Array:
                    data.AsArray();
                    foreach (JToken item in (JArray)token)
                    {
                        data.list.Add(item.Type == JTokenType.Null ? null : FromToken(item));
                    }
                    break;
                case JTokenType.Integer:
                    long number = token.Value<long>();
                    if (number >= int.MinValue && number <= int.MaxValue)
                    {
                        data.type = JsonType.Int;
                        data.value = (int)number;
                    }
                    else
                    {
                        data.type = JsonType.Long;
                        data.value = number;
                    }
                    break;
                case JTokenType.Float:
                    data.type = JsonType.Double;
                    data.value = token.Value<double>();
                    break;
                case JTokenType.Boolean:
                    data.type = JsonType.Boolean;
                    data.value = token.Value<bool>();
                    break;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    break;
                default:
                    data.type = JsonType.String;
                    data.value = token.ToString();
                    break;
            }
            return data;
        }

        internal JToken ToToken()
        {
            switch (type)
            {
                case JsonType.Object:
                    JObject obj = new JObject();
                    foreach (KeyValuePair<string, JsonData> pair in dict)
                    {
                        obj[pair.Key] = pair.Value == null ? JValue.CreateNull() : pair.Value.ToToken();
                    }
                    return obj;
                case JsonType.Array:
                    JArray array = new JArray();
                    foreach (JsonData item in list)
                    {
                        array.Add(item == null ? JValue.CreateNull() : item.ToToken());
                    }
                    return array;
                case JsonType.None:
                    return JValue.CreateNull();
                default:
                    return new JValue(value);
            }
        }
    }

    public static class JsonMapper
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static JsonData ToObject(string json)
        {
            return JsonData.FromToken(JsonConvert.DeserializeObject<JToken>(json, settings));
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static string ToJson(object obj)
        {
            JsonData data = obj as JsonData;
            if (data != null)
            {
                return data.ToJson();
            }
            return JsonConvert.SerializeObject(obj, settings);
        }
    }
}
