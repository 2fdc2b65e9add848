/*
 * Converts CustomDimmingCurveDetails to and from a flat JSON object whose values are all JSON
 * strings. Write goes through the public instance properties declared on the class itself and
 * emits only CurvePoints and CurveIndex. CurvePoints becomes a string that holds its own JSON
 * array of [x, y] integer pairs, and CurveIndex becomes its decimal text. Read walks the tokens of
 * one object, rebuilds the points through AddCurvePoints and parses the index with
 * Convert.ToInt32. Any other property it finds is read past with no effect.
 */
using System.Drawing;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class DimmingCurveDetailsJsonConverter : JsonConverter<CustomDimmingCurveDetails>
    {
        public override CustomDimmingCurveDetails Read(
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

            CustomDimmingCurveDetails customDimmingCurveDetails = new CustomDimmingCurveDetails();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return customDimmingCurveDetails;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    string propName = reader.GetString() ?? "";
                    reader.Read();
                    // Each value is read with GetString, so every value must be a JSON string or
                    // null; null becomes an empty string.
                    string jsonValue = reader.GetString() ?? "";

                    // A property name that matches no public instance property makes First throw,
                    // so unknown names fail the whole read rather than being skipped.
                    PropertyInfo prop = customDimmingCurveDetails.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .First(x => x.Name.Equals(propName));

                    if (propName == nameof(customDimmingCurveDetails.CurvePoints))
                    {
                        // The string is parsed again as JSON with default options. For example,
                        // "[[0,0],[100,255]]" yields two pairs.
                        var points = JsonSerializer.Deserialize(jsonValue, typeof(IEnumerable<int[]>), (JsonSerializerOptions?)null) as IEnumerable<int[]>;

                        foreach (int[] point in points)
                        {
                            // Element 0 of each pair is taken as X and element 1 as Y, so every
                            // pair needs at least two numbers.
                            customDimmingCurveDetails.AddCurvePoints(point[0], point[1]);
                        }
                    }
                    else if (propName == nameof(customDimmingCurveDetails.CurveIndex))
                    {
                        prop.SetValue(customDimmingCurveDetails, Convert.ToInt32(jsonValue));

                    }
                    else
                    {

                    }
                }
            }

            return customDimmingCurveDetails;
        }

        public override void Write(
            Utf8JsonWriter writer,
            CustomDimmingCurveDetails value,
            JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            foreach (PropertyInfo prop in value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Comparing the declaring type's name leaves out properties inherited from base
                // classes.
                if (prop.DeclaringType!.Name.Equals(nameof(CustomDimmingCurveDetails)))
                {
                    if (prop.Name == nameof(CustomDimmingCurveDetails.CurvePoints))
                    {
                        // For example, points (0,0) and (100,255) become the string
                        // "[[0,0],[100,255]]", which Read parses back into the same pairs.
                        var points = prop.GetValue(value) as List<Point>;

                        var pntArr = points!.Select(point => new int[] { point.X, point.Y });

                        var convertString = JsonSerializer.Serialize(pntArr);

                        writer.WriteString(
                            prop.Name,
                            convertString);
                    }

                    else if (prop.Name == nameof(CustomDimmingCurveDetails.CurveIndex))
                    {
                        // The index is written as text, for example 3 becomes "3", and Read turns
                        // it back into an integer with Convert.ToInt32.
                        writer.WriteString(
                            prop.Name,
                            prop.GetValue(value)?.ToString());
                    }
                    else
                    {
                    }
                }
                else
                {

                }

            }

            writer.WriteEndObject();

        }
    }
}
