// Stand-in for the JSONObject library: a JSON value tree parsed with System.Text.Json, written back as compact JSON.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    enum Kind { NULL, STRING, NUMBER, BOOL, OBJECT, ARRAY }

    Kind kind = Kind.OBJECT;
    readonly List<string> keys = new List<string>();
    string numText;
    bool b;

    // Array items, or object values (in the order of their keys).
    public List<JSONObject> list = new List<JSONObject>();
    // String value (null unless this is a string).
    public string str;
    // Integer value of a number.
    public long i;

    // An empty object.
    public JSONObject() { }

    // Parses text; text that is not JSON gives an empty object. The other parameters are accepted and ignored.
    public JSONObject(string text, int maxDepth, bool storeExcessLevels, bool strict)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(text))
                CopyFrom(doc.RootElement);
        }
        catch (JsonException) { }
    }

    JSONObject(Kind kind) { this.kind = kind; }

    JSONObject(JsonElement e) { CopyFrom(e); }

    void CopyFrom(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                kind = Kind.OBJECT;
                foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(new JSONObject(p.Value)); }
                break;
            case JsonValueKind.Array:
                kind = Kind.ARRAY;
                foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
                break;
            case JsonValueKind.String:
                kind = Kind.STRING; str = e.GetString();
                break;
            case JsonValueKind.Number:
                SetNumber(e.GetRawText());
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                kind = Kind.BOOL; b = e.GetBoolean();
                break;
            default:
                kind = Kind.NULL;
                break;
        }
    }

    /// <summary>
    /// Keeps the number's raw text for output and its integer part in i, so "2.9" fails the long
    /// parse, parses as a double and gives 2; there is no floating-point field here, unlike
    /// JSONObject, whose n holds the number as a float or double.
    /// </summary>
    void SetNumber(string text)
    {
        kind = Kind.NUMBER;
        numText = text;
        long l;
        double d;
        if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) i = l;
        else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) i = (long)d;
    }

    // A new empty array on each access.
    public static JSONObject arr
    {
        get { return new JSONObject(Kind.ARRAY); }
    }

    static JSONObject StringValue(string value)
    {
        if (value == null) return new JSONObject(Kind.NULL);
        JSONObject o = new JSONObject(Kind.STRING);
        o.str = value;
        return o;
    }

    static JSONObject NumberValue(string text)
    {
        JSONObject o = new JSONObject(Kind.NULL);
        o.SetNumber(text);
        return o;
    }

    // Appends an item to an array.
    public void Add(JSONObject obj)
    {
        if (kind == Kind.NULL) kind = Kind.ARRAY;
        list.Add(obj ?? new JSONObject(Kind.NULL));
    }

    public void AddField(string name, JSONObject obj)
    {
        if (kind == Kind.NULL) kind = Kind.OBJECT;
        keys.Add(name);
        list.Add(obj ?? new JSONObject(Kind.NULL));
    }

    public void AddField(string name, string value) { AddField(name, StringValue(value)); }

    public void AddField(string name, int value) { AddField(name, NumberValue(value.ToString(CultureInfo.InvariantCulture))); }

    // Replaces the named field, or adds it.
    public void SetField(string name, JSONObject obj)
    {
        int index = keys.IndexOf(name);
        if (index < 0) AddField(name, obj);
        else list[index] = obj ?? new JSONObject(Kind.NULL);
    }

    public void SetField(string name, string value) { SetField(name, StringValue(value)); }

    // The named field, or null when there is none.
    public JSONObject GetField(string name)
    {
        if (kind != Kind.OBJECT) return null;
        int index = keys.IndexOf(name);
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    // The named string field into field; fallback (and false) when it is absent or not a string.
    public bool GetField(out string field, string name, string fallback)
    {
        JSONObject o = GetField(name);
        if (o != null && o.kind == Kind.STRING)
        {
            field = o.str;
            return true;
        }
        field = fallback;
        return false;
    }

    public bool HasField(string name)
    {
        return kind == Kind.OBJECT && keys.Contains(name);
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    void Write(StringBuilder sb)
    {
        switch (kind)
        {
            case Kind.STRING: WriteString(sb, str); break;
            case Kind.NUMBER: sb.Append(numText); break;
            case Kind.BOOL: sb.Append(b ? "true" : "false"); break;
            case Kind.NULL: sb.Append("null"); break;
            case Kind.ARRAY:
                sb.Append('[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    (list[k] ?? new JSONObject(Kind.NULL)).Write(sb);
                }
                sb.Append(']');
                break;
            default:
                sb.Append('{');
                for (int k = 0; k < keys.Count && k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    WriteString(sb, keys[k]);
                    sb.Append(':');
                    (list[k] ?? new JSONObject(Kind.NULL)).Write(sb);
                }
                sb.Append('}');
                break;
        }
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"').Append(JsonEncodedText.Encode(s ?? "", JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString()).Append('"');
    }
}
