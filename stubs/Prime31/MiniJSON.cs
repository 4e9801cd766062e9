// Stands in for Prime31's MiniJSON: JSON text to and from Hashtable, ArrayList, double, string,
// bool and null, the parsing handed to Newtonsoft.Json.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Decoding walks the Newtonsoft token tree recursively, turning objects into Hashtables, arrays
/// into ArrayLists and every number, whole or not, into a double.
/// </summary>
public class MiniJSON
{
    public static string jsonEncode(object json)
    {
        return JsonConvert.SerializeObject(json);
    }

    public static object jsonDecode(string json)
    {
        return Decode(JToken.Parse(json));
    }

    private static object Decode(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var table = new Hashtable();
                foreach (var property in ((JObject)token).Properties())
                {
                    table[property.Name] = Decode(property.Value);
                }
                return table;
            case JTokenType.Array:
                var list = new ArrayList();
                foreach (var item in token)
                {
                    list.Add(Decode(item));
                }
                return list;
            case JTokenType.Integer:
            case JTokenType.Float:
                return token.ToObject<double>();
            default:
                return ((JValue)token).Value;
        }
    }
}
