/*
 * Converts CustomLoadProfileAndDimmingCurveDetails to and from a JSON object with two string
 * members. Each member holds the complete nested JSON of one part, so that inner JSON is escaped
 * inside an outer string. LoadProfileDetails is handled by LoadProfileDetailsJsonConverter and
 * DimmingCurveDetails by DimmingCurveDetailsJsonConverter. Write serializes each part into an
 * indented string, writing an empty string when the part is null. Read deserializes each non-empty
 * string with the matching converter and maps an empty string or JSON null back to null.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class LoadProfileAndDimmingCurveDetailsJsonConverter : JsonConverter<CustomLoadProfileAndDimmingCurveDetails>
    {
        public override CustomLoadProfileAndDimmingCurveDetails? Read(
                            ref Utf8JsonReader reader,
                            Type typeToConvert,
                            JsonSerializerOptions options)
        {
            // The reader must be positioned on the object's opening brace when the converter is
            // called, or a JsonException is thrown.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException();
            }

            // Members missing from the JSON keep whatever values the constructor gives them.
            CustomLoadProfileAndDimmingCurveDetails retrievedDetails = new CustomLoadProfileAndDimmingCurveDetails();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return retrievedDetails;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    string propName = reader.GetString() ?? "";
                    reader.Read();
                    // Both members are strings, so GetString reads the whole nested document. A
                    // JSON null comes back as null and is turned into an empty string here.
                    string jsonValue = reader.GetString() ?? "";

                    if (propName == nameof(retrievedDetails.LoadProfileDetails))
                    {
                        // A fresh options object is built holding only the part's converter; the
                        // outer options passed to Read are not used for the nested parse.
                        var jsonConverterOption = new JsonSerializerOptions();
                        jsonConverterOption.Converters.Add(new LoadProfileDetailsJsonConverter());
                        // An empty string means the part was null when it was written, so it is
                        // restored as null rather than parsed.
                        retrievedDetails.LoadProfileDetails = string.IsNullOrEmpty(jsonValue) ? null : JsonSerializer.Deserialize<CustomLoadProfileDetails>(jsonValue, jsonConverterOption);
                    }
                    else if (propName == nameof(retrievedDetails.DimmingCurveDetails))
                    {
                        var jsonConverterOption = new JsonSerializerOptions();
                        jsonConverterOption.Converters.Add(new DimmingCurveDetailsJsonConverter());
                        retrievedDetails.DimmingCurveDetails = string.IsNullOrEmpty(jsonValue) ? null : JsonSerializer.Deserialize<CustomDimmingCurveDetails>(jsonValue, jsonConverterOption);
                    }
                    else
                    {
                    }
                }
                else
                {

                }

            }

            return retrievedDetails;
        }

        public override void Write(
                    Utf8JsonWriter writer,
                    CustomLoadProfileAndDimmingCurveDetails value,
                    JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            foreach (PropertyInfo prop in value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Properties inherited from base classes are skipped, so only members declared on
                // this class are written.
                if (!prop.DeclaringType!.Name.Equals(nameof(CustomLoadProfileAndDimmingCurveDetails))) continue;

                if (prop.Name == nameof(CustomLoadProfileAndDimmingCurveDetails.DimmingCurveDetails))
                {
                    // A null part is written as an empty string, which Read turns back into null.
                    string convertString = SerializeDimmingCurveDetails(prop.GetValue(value) as CustomDimmingCurveDetails);
                    writer.WriteString(prop.Name, convertString);
                }
                else if (prop.Name == nameof(CustomLoadProfileAndDimmingCurveDetails.LoadProfileDetails))
                {
                    string convertString = SerializeLoadProfileDetails(prop.GetValue(value) as CustomLoadProfileDetails);
                    writer.WriteString(prop.Name, convertString);
                }
                else
                {
                }

            }

            writer.WriteEndObject();

        }

        /// <summary>
        /// Produces the nested JSON text for the load profile part, or an empty string for null,
        /// using the same converter that Read uses to parse it.
        /// </summary>
        private string SerializeLoadProfileDetails(CustomLoadProfileDetails? loadProfileDetails)
        {
            if (loadProfileDetails == null) return string.Empty;

            // WriteIndented puts line breaks and indentation into the nested text, and these are
            // then escaped inside the outer JSON string.
            JsonSerializerOptions jsonOption = new JsonSerializerOptions
            {
                ReferenceHandler = ReferenceHandler.IgnoreCycles,
                WriteIndented = true
            };

            jsonOption.Converters.Add(new LoadProfileDetailsJsonConverter());

            return JsonSerializer.Serialize(loadProfileDetails, jsonOption);

        }

        /// <summary>
        /// Produces the nested JSON text for the dimming curve part, or an empty string for null.
        /// Its points come out as a string within a string, one level deeper than in
        /// DimmingCurveDetailsJsonConverter alone.
        /// </summary>
        private string SerializeDimmingCurveDetails(CustomDimmingCurveDetails? dimmingCurveDetails)
        {
            if (dimmingCurveDetails == null) return string.Empty;

            JsonSerializerOptions jsonOption = new JsonSerializerOptions
            {
                ReferenceHandler = ReferenceHandler.IgnoreCycles,
                WriteIndented = true
            };

            jsonOption.Converters.Add(new DimmingCurveDetailsJsonConverter());

            return JsonSerializer.Serialize(dimmingCurveDetails, jsonOption);

        }
    }
}
