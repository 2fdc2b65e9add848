/*
 * Converts CustomLoadProfileDetails to and from a flat JSON object of string values, using
 * JsonPropertyName attributes for member names where they are present. The constructor builds a
 * map from JSON name to property name over the public properties declared on the class itself.
 * Write emits each of those properties as text under its JSON name. Read looks up each incoming
 * name in the map and skips unknown ones. It then converts the value by fixed lists of property
 * names: text as is, whole numbers through Convert.ToInt32, and step or duration values as
 * decimals rounded to two places. A mapped property outside those lists keeps its default value.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class LoadProfileDetailsJsonConverter : JsonConverter<CustomLoadProfileDetails>
    {
        /// <summary>
        /// Keyed by the name used in JSON, which can differ from the property name when a
        /// JsonPropertyName attribute is present; the value is the property name.
        /// </summary>
        private IDictionary<string, string> jsonPropertyNameMappingDictionary;

        public LoadProfileDetailsJsonConverter()
        {
            jsonPropertyNameMappingDictionary = new Dictionary<string, string>();
            CustomLoadProfileDetails loadProfileDetails = new CustomLoadProfileDetails();
            foreach (var prop in loadProfileDetails.GetType()
                                                   .GetProperties(BindingFlags.Instance|BindingFlags.Public))
            {
                // Inherited properties are left out of the map, so their names count as unknown
                // when reading.
                if (prop.DeclaringType!.Name.Equals(nameof(CustomLoadProfileDetails)))
                {
                    var jsonPropName = prop.GetCustomAttribute<JsonPropertyNameAttribute>();
                    // Dictionary.Add throws on a duplicate key, so two properties that share one
                    // JSON name make the constructor throw.
                    jsonPropertyNameMappingDictionary.Add(jsonPropName == null ? prop.Name : jsonPropName.Name, prop.Name);
                }
            }
        }
        public override CustomLoadProfileDetails? Read(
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

            CustomLoadProfileDetails retrievedDetails = new CustomLoadProfileDetails();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return retrievedDetails;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    string jsonPropName = reader.GetString() ?? "";
                    reader.Read();
                    // A JSON null, as written for a null property, arrives here as an empty
                    // string.
                    string jsonValue = reader.GetString() ?? "";

                    // Unknown names are skipped. Because every value is a single string token
                    // already consumed, the next Read starts at the following property.
                    if (!jsonPropertyNameMappingDictionary.ContainsKey(jsonPropName))
                    {
                        continue;
                    }

                    string actualPropName = jsonPropertyNameMappingDictionary[jsonPropName];

                    // The lookup always succeeds, because the map was built from this same set of
                    // properties.
                    PropertyInfo prop = retrievedDetails.GetType()
                                                        .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                                        .First(x => x.Name.Equals(actualPropName));

                    if (actualPropName == nameof(retrievedDetails.LoadBrand) ||
                        actualPropName == nameof(retrievedDetails.LoadModel) ||
                        actualPropName == nameof(retrievedDetails.CustomNotes) ||
                        actualPropName == nameof(retrievedDetails.LoadTypeName) ||
                        actualPropName == nameof(retrievedDetails.DimmingModeName))
                    {
                        // Text properties take the string unchanged, including an empty string
                        // from a JSON null.
                        prop.SetValue(retrievedDetails, jsonValue);
                    }

                    else if (actualPropName == nameof(retrievedDetails.LoadProfileIndex) ||
                             actualPropName == nameof(retrievedDetails.LoadQuantity) ||
                             actualPropName == nameof(retrievedDetails.MainsFrequency) ||
                             actualPropName == nameof(retrievedDetails.MinConduction) ||
                             actualPropName == nameof(retrievedDetails.MaxConduction) ||
                             actualPropName == nameof(retrievedDetails.StartupConduction))
                    {
                        // Whole-number properties are parsed from their text, for example "50"
                        // becomes 50.
                        prop.SetValue(retrievedDetails, Convert.ToInt32(jsonValue));
                    }

                    else if (actualPropName == nameof(retrievedDetails.FadeWhenOnStepSize) ||
                             actualPropName == nameof(retrievedDetails.FadeToOffStepSize) ||
                             actualPropName == nameof(retrievedDetails.StartupDuration) ||
                             actualPropName == nameof(retrievedDetails.StartupFadeStepSize) ||
                             actualPropName == nameof(retrievedDetails.StartupFadeToTargetStepSize))
                    {
                        // Parsed with either a comma or a dot as the decimal separator, then
                        // rounded to two places using the default to-even rounding, so "0.125"
                        // becomes 0.12.
                        prop.SetValue(retrievedDetails, Math.Round(Convert.ToDecimal(jsonValue.Replace(',', '.'), CultureInfo.InvariantCulture),2));
                    }

                    else
                    {

                    }
                }
            }

            // Reached only when the input runs out before the closing brace; a complete object
            // returns from inside the loop.
            return retrievedDetails;
        }

        public override void Write(
                   Utf8JsonWriter writer,
                   CustomLoadProfileDetails value,
                   JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            foreach (PropertyInfo prop in value.GetType()
                                               .GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (prop.DeclaringType!.Name.Equals(nameof(CustomLoadProfileDetails)))
                {
                    // Values are written with ToString, so a decimal written under a comma-decimal
                    // culture, such as "0,5", is accepted by Read because Read swaps the comma for
                    // a dot. A null value is written as JSON null.
                    var jsonPropName = prop.GetCustomAttribute<JsonPropertyNameAttribute>();
                    writer.WriteString(
                                     jsonPropName == null ? prop.Name : jsonPropName.Name,
                                     prop.GetValue(value)?.ToString());
                }
            }

            writer.WriteEndObject();
        }
    }
}
