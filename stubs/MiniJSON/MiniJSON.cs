// Stands in for MiniJSON (global static class): JSON text to and from Hashtable/ArrayList, handed on to Newtonsoft.Json.
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class MiniJSON
{
	// Objects become Hashtable, arrays ArrayList, numbers long or double; text that is not JSON gives null.
	public static object jsonDecode(string json)
	{
		if (json == null)
			return null;
		// Date-like strings stay strings, as MiniJSON gives them.
		try { return ToPlain(JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })); }
		catch (JsonException) { return null; }
	}

	public static string jsonEncode(object json)
	{
		return JsonConvert.SerializeObject(json);
	}

	static object ToPlain(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				var table = new Hashtable();
				foreach (JProperty property in ((JObject)token).Properties())
					table[property.Name] = ToPlain(property.Value);
				return table;
			case JTokenType.Array:
				var list = new ArrayList();
				foreach (JToken item in (JArray)token)
					list.Add(ToPlain(item));
				return list;
			case JTokenType.Integer: return token.Value<long>();
			case JTokenType.Float: return token.Value<double>();
			case JTokenType.Null: return null;
			case JTokenType.Boolean: return token.Value<bool>();
			default: return token.ToString();
		}
	}
}
