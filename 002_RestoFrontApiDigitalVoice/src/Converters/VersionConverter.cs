/*
 * Reads and writes IVersion values as JSON, choosing the concrete class from the VersionType field
 * before filling it in.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.DigitalVoice.Models.Configs;

namespace Resto.Front.Api.DigitalVoice.Converters
{
    public class VersionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IVersion).IsAssignableFrom(objectType);
        }
        
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var jo = JObject.Load(reader);
            // A missing field gives null here, which falls through to the exception below.
            var versionType = jo["VersionType"]?.ToString();
            IVersion version;

            if (versionType == "V1")
                version = new V1();
            else
                throw new NotSupportedException("Unknown version: " + versionType);

            // Populate fills the new V1 from the buffered object, so V1 defaults stay for any
            // field the JSON lacks.
            serializer.Populate(jo.CreateReader(), version);
            return version;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The runtime type is serialized, so VersionType is written out and can be read back.
            var jo = JObject.FromObject(value, serializer);
            jo.WriteTo(writer);
        }
    }
}
