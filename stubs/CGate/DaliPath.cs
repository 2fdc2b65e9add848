// Stand-in for the C-Gate server (see Program.cs): the paths DALI SESSION GET, MULTIGET and SET take, over a session's
// JSON tree, written from the paths the program sends. A path is steps split by '/': a name, then any of [n] (from 1),
// [*] or a condition on the element ([@a=1 and b>0], [@name='x'], [string-length(@value) > 0]); a name that holds an
// array stands for each of its elements, unless a GET or SET names the array itself. The first step oids[@name='x']
// finds the object whose OID is x. A whole GET may also be count(path), with an optional comparison, or func:name(...)
// (Dali.cs).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CGateStandIn;

public sealed partial class CGateStandInServer
{
    /// <summary>A node a path reached: its value, the object or array that holds it, and the path that names it.</summary>
    private sealed record DaliHit(JsonNode Value, JsonNode Holder, string Key, int Index, string Path);

    private sealed record DaliStep(string Name, List<string> Conditions);

    /// <summary>Splits text at a separator that is not inside brackets, parentheses or quotes.</summary>
    private static List<string> DaliSplit(string text, char separator)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        char quote = '\0';
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quote != '\0')
            {
                if (c == quote) quote = '\0';
            }
            else if (c is '\'' or '"') quote = c;
            else if (c is '[' or '(') depth++;
            else if (c is ']' or ')') depth--;
            else if (c == separator && depth == 0)
            {
                parts.Add(text[start..i]);
                start = i + 1;
            }
        }

        parts.Add(text[start..]);
        return parts;
    }

    private static List<DaliStep> DaliSteps(string path)
    {
        var steps = new List<DaliStep>();
        foreach (var part in DaliSplit(path.Trim().TrimStart('/'), '/'))
        {
            var open = part.IndexOf('[');
            var conditions = new List<string>();
            for (int depth = 0, start = 0, i = Math.Max(open, 0); open >= 0 && i < part.Length; i++)
            {
                if (part[i] == '[' && depth++ == 0) start = i + 1;
                else if (part[i] == ']' && --depth == 0) conditions.Add(part[start..i].Trim());
                else if (depth == 0 && !char.IsWhiteSpace(part[i])) throw new CGateError(400, $"Syntax error in path {path}.");
            }

            steps.Add(new DaliStep((open < 0 ? part : part[..open]).Trim(), conditions));
        }

        return steps;
    }

    /// <summary>
    /// The nodes a path reaches from the root. An array named by the last step is one node, unless eachelement is set
    /// or the step has conditions; an array named on the way stands for each of its elements.
    /// </summary>
    private static List<DaliHit> DaliSelect(JsonObject root, List<DaliStep> steps, bool eachelement)
    {
        var hits = new List<DaliHit> { new(root, null, null, -1, string.Empty) };
        for (var s = 0; s < steps.Count; s++)
        {
            var step = steps[s];
            var next = new List<DaliHit>();
            if (s == 0 && step.Name == "oids")
            {
                foreach (var hit in DaliObjects(root, string.Empty))
                {
                    var name = new JsonObject { ["name"] = ((JsonObject)hit.Value)["OID"]?.DeepClone() };
                    if (step.Conditions.All(c => DaliTest(name, c, 1))) next.Add(hit);
                }

                hits = next;
                continue;
            }

            foreach (var hit in hits)
            {
                if (hit.Value is not JsonObject holder || DaliKey(holder, step.Name) is not { } key) continue;
                var value = holder[key];
                var path = $"{hit.Path}/{step.Name}";
                if (value is JsonArray array && (eachelement || step.Conditions.Count > 0 || s < steps.Count - 1))
                {
                    for (var i = 0; i < array.Count; i++)
                    {
                        if (step.Conditions.All(c => DaliTest(array[i], c, i + 1))) next.Add(new(array[i], array, null, i, $"{path}[{i + 1}]"));
                    }
                }
                else if (step.Conditions.All(c => DaliTest(value, c, 1)))
                {
                    next.Add(new(value, holder, key, -1, path));
                }
            }

            hits = next;
        }

        return hits;
    }

    /// <summary>The key of an object that matches a name: the same, else the same but for case.</summary>
    private static string DaliKey(JsonObject holder, string name) =>
        holder.ContainsKey(name) ? name : holder.Select(p => p.Key).FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Every object under a node that carries an OID, with its path.</summary>
    private static IEnumerable<DaliHit> DaliObjects(JsonNode node, string path)
    {
        if (node is JsonObject holder)
        {
            foreach (var (key, value) in holder.ToList())
            {
                if (value is JsonObject child && child["OID"] is JsonValue) yield return new(child, holder, key, -1, $"{path}/{key}");
                if (value is JsonArray array)
                {
                    for (var i = 0; i < array.Count; i++)
                    {
                        if (array[i] is JsonObject element && element["OID"] is JsonValue) yield return new(element, array, null, i, $"{path}/{key}[{i + 1}]");
                        foreach (var hit in DaliObjects(array[i], $"{path}/{key}[{i + 1}]")) yield return hit;
                    }
                }
                else
                {
                    foreach (var hit in DaliObjects(value, $"{path}/{key}")) yield return hit;
                }
            }
        }
    }

    /// <summary>Whether a node meets one condition of a step: *, a position, or an expression on its members.</summary>
    private static bool DaliTest(JsonNode node, string condition, int position)
    {
        if (condition == "*") return true;
        if (int.TryParse(condition, out var number)) return position == number;
        var tokens = DaliTokens(condition);
        var index = 0;
        var result = DaliOr(node, tokens, ref index);
        if (index != tokens.Count) throw new CGateError(400, $"Syntax error in condition [{condition}].");
        return DaliTruth(result);
    }

    private static List<string> DaliTokens(string text)
    {
        var tokens = new List<string>();
        for (var i = 0; i < text.Length;)
        {
            var c = text[i];
            if (char.IsWhiteSpace(c))
            {
                i++;
            }
            else if (c is '\'' or '"')
            {
                var end = text.IndexOf(c, i + 1);
                if (end < 0) throw new CGateError(400, $"Syntax error: unclosed quote in {text}.");
                tokens.Add(text[i..(end + 1)]);
                i = end + 1;
            }
            else if (c is '(' or ')' or ',')
            {
                tokens.Add(c.ToString());
                i++;
            }
            else if (c is '=' or '<' or '>' or '!')
            {
                var two = i + 1 < text.Length && text[i + 1] == '=';
                tokens.Add(text.Substring(i, two ? 2 : 1));
                i += two ? 2 : 1;
            }
            else
            {
                var start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] is not ('(' or ')' or ',' or '=' or '<' or '>' or '!' or '\'' or '"'))
                {
                    i++;
                }

                tokens.Add(text[start..i]);
            }
        }

        return tokens;
    }

    private static object DaliOr(JsonNode node, List<string> tokens, ref int index)
    {
        var left = DaliAnd(node, tokens, ref index);
        while (index < tokens.Count && tokens[index] == "or")
        {
            index++;
            var right = DaliAnd(node, tokens, ref index);
            left = DaliTruth(left) || DaliTruth(right);
        }

        return left;
    }

    private static object DaliAnd(JsonNode node, List<string> tokens, ref int index)
    {
        var left = DaliComparison(node, tokens, ref index);
        while (index < tokens.Count && tokens[index] == "and")
        {
            index++;
            var right = DaliComparison(node, tokens, ref index);
            left = DaliTruth(left) && DaliTruth(right);
        }

        return left;
    }

    private static object DaliComparison(JsonNode node, List<string> tokens, ref int index)
    {
        var left = DaliOperand(node, tokens, ref index);
        if (index < tokens.Count && tokens[index] is "=" or "!=" or "<" or ">" or "<=" or ">=")
        {
            var op = tokens[index++];
            return DaliCompare(left, op, DaliOperand(node, tokens, ref index));
        }

        return left;
    }

    /// <summary>A member of the node (@name or name), a number, a quoted string, string-length(...) or (...).</summary>
    private static object DaliOperand(JsonNode node, List<string> tokens, ref int index)
    {
        if (index >= tokens.Count) throw new CGateError(400, "Syntax error: operand expected.");
        var token = tokens[index++];
        if (token == "(")
        {
            var inner = DaliOr(node, tokens, ref index);
            DaliExpect(tokens, ref index, ")");
            return inner;
        }

        if (token == "string-length")
        {
            DaliExpect(tokens, ref index, "(");
            var inner = DaliOperand(node, tokens, ref index);
            DaliExpect(tokens, ref index, ")");
            return (double)(DaliText(inner)?.Length ?? 0);
        }

        if (token[0] is '\'' or '"') return token[1..^1];
        if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return number;
        var name = token.TrimStart('@');
        return node is JsonObject holder && DaliKey(holder, name) is { } key ? DaliScalar(holder[key]) : null;
    }

    private static void DaliExpect(List<string> tokens, ref int index, string token)
    {
        if (index >= tokens.Count || tokens[index] != token) throw new CGateError(400, $"Syntax error: {token} expected.");
        index++;
    }

    /// <summary>A JSON value as a string, number or bool; an object or array as its JSON text; null as null.</summary>
    private static object DaliScalar(JsonNode node) => node switch
    {
        null => null,
        JsonValue value when value.TryGetValue<bool>(out var flag) => flag,
        JsonValue value when value.TryGetValue<double>(out var number) => number,
        JsonValue value when value.TryGetValue<string>(out var text) => text,
        _ => node.ToJsonString(),
    };

    private static string DaliText(object value) => value switch
    {
        null => null,
        bool flag => flag ? "true" : "false",
        double number => number.ToString(CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };

    private static double? DaliNumber(object value) => value switch
    {
        bool flag => flag ? 1 : 0,
        double number => number,
        string text when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) => number,
        _ => null,
    };

    private static bool DaliTruth(object value) => value switch
    {
        null => false,
        bool flag => flag,
        double number => number != 0,
        string text => text.Length > 0,
        _ => true,
    };

    /// <summary>Numbers (and true/false as 1/0) compare as numbers, anything else as text; a missing member never matches.</summary>
    private static bool DaliCompare(object left, string op, object right)
    {
        if (left == null || right == null) return false;
        int order;
        if (DaliNumber(left) is { } a && DaliNumber(right) is { } b) order = a.CompareTo(b);
        else if (op is "=" or "!=") order = string.CompareOrdinal(DaliText(left), DaliText(right)) == 0 ? 0 : 1;
        else return false;
        return op switch
        {
            "=" => order == 0,
            "!=" => order != 0,
            "<" => order < 0,
            ">" => order > 0,
            "<=" => order <= 0,
            _ => order >= 0,
        };
    }

    /// <summary>SESSION GET: the path and JSON value of the first node the expression reaches ("null" when none).</summary>
    private (string path, string value) DaliGet(DaliSession session, string expression)
    {
        var text = expression.Trim();
        if (text.StartsWith("func:", StringComparison.Ordinal)) return (text, DaliFunction(session, text[5..]));
        if (text.StartsWith("count(", StringComparison.Ordinal))
        {
            var close = DaliClose(text, 5);
            var count = (double)DaliSelect(session.Tree, DaliSteps(text[6..close]), true).Count;
            var rest = text[(close + 1)..].Trim();
            if (rest.Length == 0) return (text, count.ToString(CultureInfo.InvariantCulture));
            var tokens = DaliTokens(rest);
            if (tokens.Count != 2 || DaliNumber(tokens[1]) is not { } limit) throw new CGateError(400, $"Syntax error in {text}.");
            return (text, DaliCompare(count, tokens[0], limit) ? "true" : "false");
        }

        var hit = DaliSelect(session.Tree, DaliSteps(text), false).FirstOrDefault();
        return hit == null ? (text, "null") : (hit.Path, hit.Value?.ToJsonString() ?? "null");
    }

    /// <summary>The index of the parenthesis that closes the one at open.</summary>
    private static int DaliClose(string text, int open)
    {
        var depth = 0;
        for (var i = open; i < text.Length; i++)
        {
            if (text[i] == '(') depth++;
            else if (text[i] == ')' && --depth == 0) return i;
        }

        throw new CGateError(400, $"Syntax error: unclosed parenthesis in {text}.");
    }

    /// <summary>SESSION SET: the value (JSON) replaces what the path names; missing objects on the way are made.</summary>
    private static void DaliSet(JsonObject root, string path, string json)
    {
        JsonNode value;
        try
        {
            value = JsonNode.Parse(json);
        }
        catch (JsonException)
        {
            throw new CGateError(400, $"Syntax error: {json} is not a JSON value.");
        }

        var steps = DaliSteps(path);
        var last = steps[^1];

        // The value of a dbParams entry is kept as text, whatever JSON it is set as.
        if (last.Name == "value" && steps.Any(s => s.Name == "dbParams") && value is JsonValue plain && !plain.TryGetValue<string>(out _)) value = JsonValue.Create(plain.ToJsonString());
        var holders = DaliHolders(root, steps.Take(steps.Count - 1).ToList(), path);
        foreach (var holder in holders)
        {
            if (holder.Value is not JsonObject target) throw NotFound(path);
            var key = DaliKey(target, last.Name) ?? last.Name;
            if (last.Conditions.Count == 0)
            {
                target[key] = DaliCoerce(target[key], value?.DeepClone());
            }
            else if (last.Conditions.Count == 1 && int.TryParse(last.Conditions[0], out var position) && target[key] is JsonArray array && position >= 1 && position <= array.Count + 1)
            {
                if (position > array.Count) array.Add(value?.DeepClone());
                else array[position - 1] = DaliCoerce(array[position - 1], value?.DeepClone());
            }
            else
            {
                throw NotFound(path);
            }
        }
    }

    /// <summary>The nodes a path names, made where missing: from the longest part of it that is there, each further step must be a plain name.</summary>
    private static List<DaliHit> DaliHolders(JsonObject root, List<DaliStep> steps, string path)
    {
        for (var reached = steps.Count; reached >= 0; reached--)
        {
            var found = reached == 0 ? new List<DaliHit> { new(root, null, null, -1, string.Empty) } : DaliSelect(root, steps.Take(reached).ToList(), true);
            if (found.Count == 0) continue;
            if (reached == steps.Count) return found;
            return found.Select(hit =>
            {
                var node = hit.Value;
                foreach (var step in steps.Skip(reached))
                {
                    if (node is not JsonObject holder || step.Conditions.Count > 0) throw NotFound(path);
                    var key = DaliKey(holder, step.Name) ?? step.Name;
                    node = holder[key] as JsonObject ?? (holder[key] = new JsonObject());
                }

                return hit with { Value = node };
            }).ToList();
        }

        throw NotFound(path);
    }

    /// <summary>A number set where a true/false is kept stays true/false (0 is false), as the session's schema has it.</summary>
    private static JsonNode DaliCoerce(JsonNode existing, JsonNode value) =>
        existing is JsonValue old && old.TryGetValue<bool>(out _) && value is JsonValue number && number.TryGetValue<double>(out var n)
            ? JsonValue.Create(n != 0)
            : value;
}
