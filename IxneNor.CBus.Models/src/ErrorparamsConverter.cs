/*
 * Custom System.Text.Json converter for Errorparams. Read walks the object's tokens and fills the
 * two known properties; Write emits only the device type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Models
{
    public class ErrorparamsConverter : JsonConverter<Errorparams>
    {
        public override Errorparams Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {

            Errorparams point = null;
            // The loop stops on the closing brace, leaving the reader on the object's last token
            // as a converter must. Tokens that are not property names, such as the values of
            // unknown properties, fall through the switch.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject && reader.TokenType != JsonTokenType.EndArray)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.PropertyName:
                        // The instance is created on the first property, so an empty object "{}"
                        // reads as null.
                        if (point == null)
                        {
                            point = new Errorparams();
                        }

                        if (reader.ValueTextEquals("cbe_devicetype"))
                        {
                            reader.Read();
                            point.CbeDevicetype = reader.GetString();
                        }
                        else if (reader.ValueTextEquals("is_native"))
                        {
                            reader.Read();
                            point.IsNative = reader.GetBoolean();
                        }
                        break;

                }
            }
            return point;
        }

        public override void Write(Utf8JsonWriter writer, Errorparams value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // is_native is never written, and a null device type yields "{}", which Read turns
            // back into null.
            if (value.CbeDevicetype != null)
            {
                writer.WriteString("cbe_devicetype", value.CbeDevicetype);
            }
            writer.WriteEndObject();
        }
    }
}
