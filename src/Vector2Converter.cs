/*
 * Json.NET converter that writes a Vector2 as an object with only its x and y fields and reads
 * such an object back; it applies only where it is registered with a serializer, and only to the
 * exact Vector2 type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class Vector2Converter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(Vector2);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        Vector2 vector = (Vector2)value;
        writer.WriteStartObject();
        writer.WritePropertyName("x");
        writer.WriteValue(vector.x);
        writer.WritePropertyName("y");
        writer.WriteValue(vector.y);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Loads the whole object first, so key order in the JSON doesn't matter and keys other than x
    /// and y are ignored.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject obj = JObject.Load(reader);
        float x = obj["x"].Value<float>();
        float y = obj["y"].Value<float>();
        return new Vector2(x, y);
    }

    public override bool CanRead => true;
}
