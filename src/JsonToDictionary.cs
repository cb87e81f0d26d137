/*
 * Thin wrappers over System.Text.Json that turn an object into JSON text and JSON text back into a
 * typed object.
 */
using System.Text.Json;

namespace Common
{
	public static class JsonToDictionary
	{
		// Common.JsonToDictionary
		public static string ObjectToJSON(object obj)
		{
			return JsonSerializer.Serialize(obj);
		}

		// Common.JsonToDictionary
		public static T JSONToObject<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json);
		}
	}
}
