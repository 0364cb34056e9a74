/*
 * Converts a dictionary of block parameters to and from a flat JSON object. The keys become
 * property names and the values are the bare parameter values: the BlockParameter wrapper is
 * dropped on write and recreated on read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RevitPluginCore.Models.Requests;

namespace RevitPluginCore.Infrastructure
{
    /// <summary>
    /// Данные блока в JSON — объект "имя параметра: значение"
    /// </summary>
    public class BlockDataJsonConverter : JsonConverter<Dictionary<string, BlockParameter>>
    {
        public override void WriteJson(JsonWriter writer, Dictionary<string, BlockParameter> value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var kvp in value)
            {
                writer.WritePropertyName(kvp.Key);
                // A null entry, or an entry whose Value is null, is written as JSON null rather
                // than skipped, so its key still appears in the output.
                serializer.Serialize(writer, kvp.Value?.Value);
            }
            writer.WriteEndObject();
        }

        public override Dictionary<string, BlockParameter> ReadJson(JsonReader reader, Type objectType,
            Dictionary<string, BlockParameter> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var result = new Dictionary<string, BlockParameter>();
            // A JSON null reads as an empty dictionary rather than null, so callers can enumerate
            // the result without checking.
            if (reader.TokenType == JsonToken.Null)
                return result;

            foreach (var property in JObject.Load(reader).Properties())
                result[property.Name] = new BlockParameter { Value = property.Value.ToObject<object>() };

            return result;
        }
    }
}
