/*
 * Lets System.Text.Json read and write a property typed as interface TI through its concrete type T.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brimeto.Callarel.Authentication.Abstractions;

public class InterfaceConverter<TI, T> : JsonConverter<TI> where T : TI
{
    public override TI Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return JsonSerializer.Deserialize<T>(ref reader, options);
    }

    public override void Write(Utf8JsonWriter writer, TI value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, (T)value, options);
    }
}
