// Stand-in for the MiniJSON library, handing on to System.Text.Json: objects decode to Hashtable,
// arrays to ArrayList, numbers to double; text that isn't JSON gives null.
using System.Collections;
using System.Linq;
using System.Text.Json;

public static class MiniJSON
{
	public static string jsonEncode(object json)
	{
		return JsonSerializer.Serialize(json);
	}

	public static object jsonDecode(string json)
	{
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
				return Convert(document.RootElement);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object Convert(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject())
					table[p.Name] = Convert(p.Value);
				return table;
			case JsonValueKind.Array:
				return new ArrayList(e.EnumerateArray().Select(Convert).ToList());
			case JsonValueKind.Number:
				return e.GetDouble();
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.True:
			case JsonValueKind.False:
				return e.GetBoolean();
			default:
				return null;
		}
	}
}
