// Stand-in for the Ixtarex utility extension methods (engine library absent).
using System;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Util
{
	/// <summary>
	/// SafeGet readers look up a key only when the token is a JObject, so a missing key, a JSON
	/// null or a non-object token gives the default; bool, int and date readers parse text, and
	/// ToEpoch treats an unspecified-kind time as UTC.
	/// </summary>
	public static class UtilExtensions
	{
		public static void Populate(this JToken token, object target)
		{
			using (var reader = token.CreateReader())
				Newtonsoft.Json.JsonSerializer.CreateDefault().Populate(reader, target);
		}

		public static long ToEpoch(this DateTime time) => new DateTimeOffset(time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time).ToUnixTimeSeconds();

		public static string ToUppercase(this string s) => s?.ToUpperInvariant();

		static JToken SafeGet(JToken token, string key) => token is JObject obj ? obj[key] : null;

		public static string SafeGetString(this JToken token, string key, string defaultValue = "")
		{
			var value = SafeGet(token, key);
			return value == null || value.Type == JTokenType.Null ? defaultValue : value.ToString();
		}

		public static bool SafeGetBool(this JToken token, string key, bool defaultValue = false)
		{
			var value = SafeGet(token, key);
			if (value == null) return defaultValue;
			if (value.Type == JTokenType.Boolean) return (bool)value;
			return bool.TryParse(value.ToString(), out var b) ? b : defaultValue;
		}

		public static int SafeGetInt(this JToken token, string key, int defaultValue = 0)
		{
			var value = SafeGet(token, key);
			if (value == null) return defaultValue;
			if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float) return (int)value;
			return int.TryParse(value.ToString(), out var i) ? i : defaultValue;
		}

		public static T SafeGet<T>(this JToken token, string key)
		{
			var value = SafeGet(token, key);
			if (value == null || value.Type == JTokenType.Null)
				return default(T);
			try { return value.ToObject<T>(); }
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is Newtonsoft.Json.JsonException || e is ArgumentException) { return default(T); }
		}

		public static DateTime? SafeGetDateTime(this JToken token, string key)
		{
			var value = SafeGet(token, key);
			if (value == null || value.Type == JTokenType.Null)
				return null;
			if (value.Type == JTokenType.Date)
				return (DateTime)value;
			if (value.Type == JTokenType.Integer)
				return DateTimeOffset.FromUnixTimeSeconds((long)value).UtcDateTime;
			return DateTime.TryParse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var date) ? date : null;
		}

		public static JToken GetValueOrDefault(this JObject obj, string key, JToken defaultValue) => obj != null && obj.TryGetValue(key, out var value) ? value : defaultValue;

		public static T[] SafeGetArray<T>(this JToken token, string key, T[] defaultValue = null) => SafeGet(token, key) is JArray array ? array.ToObject<T[]>() : defaultValue;
	}
}
