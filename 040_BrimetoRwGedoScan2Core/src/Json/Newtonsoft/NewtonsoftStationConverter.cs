/*
 * Serializes a Station as a JSON object with Value and IsOverlength properties and reads it back.
 * Reading walks the tokens up to the closing brace. It accepts the two properties in any order and
 * throws on any other property name. A property that is absent keeps its default of 0 or false.
 */
using System;
using Newtonsoft.Json;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Core.Json.Newtonsoft
{
    public sealed class NewtonsoftStationConverter : JsonConverter<Station>
    {
        const string PropertyNameValue = "Value";
        const string PropertyNameIsOverlength = "IsOverlength";

        public override void WriteJson(JsonWriter writer, Station value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(PropertyNameValue);
            writer.WriteValue(value.Value);
            writer.WritePropertyName(PropertyNameIsOverlength);
            writer.WriteValue(value.IsOverlength);
            writer.WriteEndObject();
        }

        public override Station ReadJson(JsonReader reader, Type objectType, Station existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // These defaults apply to absent properties, so {"Value":12.5} reads as Station(12.5,
            // false).
            double value = 0;
            bool isOverlength = false;
            // The do-while tests the current token before reading, because the reader arrives
            // positioned on the object's first token.
            do
            {
                if (reader.TokenType == JsonToken.EndObject)
                {
                    return new Station(value, isOverlength);
                }
                
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    var propertyName = (string) reader.Value!;
                    switch (propertyName)
                    {
                        case PropertyNameValue:
                            // ReadAsDouble advances onto the value; a JSON null returns null and
                            // is rejected, with the property name as the message.
                            value = reader.ReadAsDouble() ?? throw new JsonException(PropertyNameValue);
                            break;
                        
                        case PropertyNameIsOverlength:
                            isOverlength = reader.ReadAsBoolean() ?? throw new JsonException(PropertyNameIsOverlength);
                            break;
                        
                        default:
                            // Unknown property names throw rather than being skipped.
                            throw new JsonException(propertyName);
                    }
                }
            } while (reader.Read());
            
            // Reached only when the input ends before the closing brace.
            throw new JsonException();
        }
    }
}
