using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The string table type of sf, af, tf and f. A missing key reads as string.Empty. Every set key is
/// recorded as changed, even with the same value, until clearupdata; reupdatatext sends those keys.
/// </summary>
public class mydic
{
    private Dictionary<string, string> values = new Dictionary<string, string> ();
    private Dictionary<string, string> updata = new Dictionary<string, string> ();

    public string this [string key] {
        get {
            string value;
            if (values.TryGetValue (key, out value)) {
                return value;
            }
            return string.Empty;
        }
        set {
            values [key] = value;
            updata [key] = value;
        }
    }

    public void clear ()
    {
        values.Clear ();
        updata.Clear ();
    }

    public void setvalues (Dictionary<string, string> dic)
    {
        foreach (KeyValuePair<string, string> kvp in dic) {
            values [kvp.Key] = kvp.Value;
        }
    }

    public void clearupdata ()
    {
        updata.Clear ();
    }

    public string reupdatatext ()
    {
        return JsonConvert.SerializeObject (updata);
    }
}
