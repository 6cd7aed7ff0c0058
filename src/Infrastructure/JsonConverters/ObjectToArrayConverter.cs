/*
 * Reads a JSON value into a List<string> whether it arrives as an array or as an object, and
 * writes lists back through the serializer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.JsonConverters
{
    public class ObjectToArrayConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<string>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);

            var returnValue = new List<string>();

            // Object form: each property's value becomes an entry in property order and the keys
            // are dropped, so {"a":"x","b":"y"} gives ["x","y"].
            if (token.Type == JTokenType.Object)
            {
                var properties = JObject.Parse(token.ToString());

                foreach (var property in properties)
                    returnValue.Add(property.Value.ToString());
            }

            else if (token.Type == JTokenType.Array)
                returnValue = token.ToObject<List<string>>();

            // Any other token, such as null or a single string, yields an empty list rather than
            // an error.
            return returnValue;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
