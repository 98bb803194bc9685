// Stand-in for the Ixtarex engine's localization formatter (engine library absent): string tables from
// "Localization/<language>/<table>.json" (flat id -> text), {0}/{name} argument formatting, numbers, dates, durations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	[Component("Game Definition/Localization Formatter", true)]
	public class LocalizationFormatterComponent : Component
	{
		readonly Dictionary<(string, string), StringTable> tables = new Dictionary<(string, string), StringTable>();

		public LanguageInfo DefaultLanguage { get; set; } = LanguageInfo.English;
		public Culture DefaultCulture => new Culture(DefaultLanguage);
		public List<string> SupportedLanguages => LanguageInfo.Languages.Select(l => l.LanguageCode).ToList();

		public event Action<LanguageInfo, StringTable> StringTableChanged;

		public bool IsLanguageSupported(LanguageInfo language) => language != null && LanguageInfo.Languages.Contains(language);

		public void ClearCache()
		{
			lock (tables) tables.Clear();
		}

		public void CleanTables(LanguageInfo keep)
		{
			lock (tables)
				foreach (var key in tables.Keys.Where(k => k.Item1 != keep?.LanguageCode).ToList())
					tables.Remove(key);
		}

		public bool IsTableLoaded(LanguageInfo language, string tableId)
		{
			lock (tables) return tables.ContainsKey((language?.LanguageCode, tableId));
		}

		public StringTable GetTable(LanguageInfo language, string tableId)
		{
			lock (tables)
				if (tables.TryGetValue((language?.LanguageCode, tableId), out var table))
					return table;
			return LoadTable(language, tableId);
		}

		public StringTable LoadTable(LanguageInfo language, string tableId)
		{
			string json = null;
			var path = "Localization/" + language?.LanguageCode + "/" + tableId + ".json";
			if (GlfStream.Exists(path))
				json = AssetStream.ReadAllText(path, false);
			return LoadTable(language, tableId, string.IsNullOrEmpty(json) ? null : JToken.Parse(json));
		}

		public StringTable LoadTable(LanguageInfo language, string tableId, JToken token)
		{
			var table = new StringTable { TableId = tableId };
			if (token is JObject obj)
				foreach (var pair in obj)
					table.StringMap[pair.Key] = pair.Value?.ToString();
			StringTableChanged?.Invoke(language, table);
			lock (tables) tables[(language?.LanguageCode, tableId)] = table;
			return table;
		}

		string Lookup(Culture culture, LocId locId)
		{
			var table = GetTable(culture.Language ?? DefaultLanguage, locId.TableId);
			return table.StringMap.TryGetValue(locId.Id, out var text) && text != null ? text : locId.FullId;
		}

		public string FormatString(Culture culture, LocId locId, LocParams locParams, bool mustFormatArguments, Dictionary<string, object> formatParams)
		{
			var text = Lookup(culture, locId);
			if (formatParams == null || formatParams.Count == 0)
				return text;
			var builder = new StringBuilder(text);
			foreach (var pair in formatParams)
				builder.Replace("{" + pair.Key + "}", mustFormatArguments ? FormatArgument(culture, pair.Value) : pair.Value?.ToString());
			return builder.ToString();
		}

		public string FormatString(Culture culture, LocId locId, LocParams locParams, bool mustFormatArguments, params object[] formatParams)
		{
			var text = Lookup(culture, locId);
			if (formatParams == null || formatParams.Length == 0)
				return text;
			var args = mustFormatArguments ? formatParams.Select(a => (object)FormatArgument(culture, a)).ToArray() : formatParams;
			try { return string.Format(culture.CultureInfo, text, args); }
			catch (FormatException) { return text; }
		}

		string FormatArgument(Culture culture, object value)
		{
			switch (value)
			{
				case null: return "";
				case LocId id: return Lookup(culture, id);
				case string s: return s;
				default: return value is IConvertible && !(value is bool) && !(value is char) && !(value is Enum) ? FormatNumber(culture, value) : value.ToString();
			}
		}

		public string ApplyFontFromLanguage(string str, LanguageInfo language) => str;
		public string ApplyFontAsLengthEncode(string str, LanguageInfo language) => str;
		public string ApplyIdealFont(string str) => str;
		public string ApplyVirtualFont(string str, string virtualFont) => str;
		public string ApplyFontSize(string str, int size) => $"<font size=\"{size}\">{str}</font>";
		public string ApplyFontDirection(string str, LocDirection direction) => direction == LocDirection.RightToLeft ? "\u202B" + str + "\u202C" : str;
		public string ApplyFontAlignment(string str, LocAlignment alignment) => $"<p align=\"{alignment.ToString().ToLowerInvariant()}\">{str}</p>";

		public string FormatNumber(Culture culture, object obj)
		{
			switch (obj)
			{
				case null: return "";
				case string s: return FormatNumber(culture, s);
				case float f: return FormatNumber(culture, (double)f);
				case double d: return FormatNumber(culture, d);
				case decimal m: return FormatNumber(culture, (double)m);
				default:
					try { return FormatNumber(culture, Convert.ToInt64(obj, CultureInfo.InvariantCulture)); }
					catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return obj.ToString(); }
			}
		}

		public string FormatNumber(Culture culture, string str)
		{
			if (long.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return FormatNumber(culture, l);
			if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return FormatNumber(culture, d);
			return str;
		}

		public string FormatNumber(Culture culture, long i) => i.ToString("N0", culture.CultureInfo);
		public string FormatNumber(Culture culture, double f) => f.ToString(f == Math.Floor(f) ? "N0" : "#,0.##", culture.CultureInfo);
		public string FormatMoney(Culture culture, long amount) => amount.ToString("N0", culture.CultureInfo);

		public string FormatDate(Culture culture, DateTime date, string format) => date.ToString(format ?? "d", culture.CultureInfo);
		public string FormatDate(Culture culture, DateTimeOffset date, string format) => date.ToString(format ?? "d", culture.CultureInfo);

		public string FormatDuration(Culture culture, Time duration, int maxNumberOfUnits) => FormatDuration(culture, TimeSpan.FromMilliseconds(duration.Milliseconds), maxNumberOfUnits);

		public string FormatDuration(Culture culture, TimeSpan duration, int maxNumberOfUnits)
		{
			if (duration < TimeSpan.Zero)
				duration = TimeSpan.Zero;
			var units = new[] { ((long)duration.TotalDays, "d"), ((long)duration.Hours, "h"), ((long)duration.Minutes, "m"), ((long)duration.Seconds, "s") };
			int first = Array.FindIndex(units, u => u.Item1 > 0);
			if (first < 0)
				return "0s";
			var parts = units.Skip(first).Take(Math.Max(1, maxNumberOfUnits)).Select(u => u.Item1.ToString(culture.CultureInfo) + u.Item2);
			return string.Join(" ", parts);
		}

		public string FormatName(LanguageInfo language, string name) => name;

		public int CountIdsThatContainsFilter(LanguageInfo language, string tableId, string filter)
		{
			return GetTable(language, tableId).StringMap.Keys.Count(k => filter == null || k.Contains(filter));
		}
	}
}
