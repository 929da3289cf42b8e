using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Each parameter is a separate one-field object; numbers and bools are stored as strings.
/// </summary>
public class TelemetryParameters {

    private List<JSONObject> parameters = new List<JSONObject>();

    public void Add (string key, string value )
    {
        JSONObject obj = new JSONObject();
        obj.AddField(key, value);
        parameters.Add( obj );
    }

    public void Add(string key, int value)
    {
        JSONObject obj = new JSONObject();
        obj.AddField(key, value.ToString());
        parameters.Add(obj);
    }

    public void Add(string key, float value)
    {
        JSONObject obj = new JSONObject();
        // Formatted without the device's culture, so 1.5 is always "1.5".
        obj.AddField(key, value.ToString(CultureInfo.InvariantCulture));
        parameters.Add(obj);
    }

    public void Add(string key, bool value)
    {
        JSONObject obj = new JSONObject();
        obj.AddField(key, value.ToString());
        parameters.Add(obj);
    }

    // Since we only want to allow the object itself to modify the list we have a getter to get access to the list
    // after it has been constructed.
    public List<JSONObject> Parameters {
        get { return parameters; }
    }
}
