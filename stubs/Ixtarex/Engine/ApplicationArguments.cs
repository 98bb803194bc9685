// Stand-in for the Ixtarex engine's command-line parser ApplicationArguments (native engine library absent).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ixtarex.Engine
{
	public static class ApplicationArguments
	{
		public static T Parse<T>(string arguments) where T : new()
		{
			var result = new T();
			var fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance)
				.GroupBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
			var words = Split(arguments ?? "");
			var bare = new List<string>();
			for (int i = 0; i < words.Count; i++)
			{
				var word = words[i];
				if (!IsOption(word))
				{
					bare.Add(word);
					continue;
				}
				var name = word.TrimStart('-');
				string value = null;
				var equals = name.IndexOf('=');
				if (equals >= 0)
				{
					value = name.Substring(equals + 1);
					name = name.Substring(0, equals);
				}
				fields.TryGetValue(name, out var field);
				if (field != null && field.Name == "Args")
					field = null;
				var type = field == null ? null : Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
				if (value == null)
				{
					var hasNext = i + 1 < words.Count && !IsOption(words[i + 1]);
					if (type == typeof(bool))
					{
						if (hasNext && bool.TryParse(words[i + 1], out _))
							value = words[++i];
					}
					else if (hasNext)
						value = words[++i];
				}
				if (field == null)
					continue;
				field.SetValue(result, Convert(type, value));
			}
			var argsField = fields.TryGetValue("Args", out var af) && af.FieldType == typeof(string[]) ? af : null;
			argsField?.SetValue(result, bare.ToArray());
			return result;
		}

		private static bool IsOption(string word) => word.Length > 1 && word[0] == '-' && !char.IsDigit(word[1]) && word[1] != '.';

		private static object Convert(Type type, string value)
		{
			if (type == typeof(bool))
				return value == null || bool.Parse(value);
			if (type == typeof(string))
				return value;
			if (type == typeof(string[]))
				return value == null ? new string[0] : value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
			if (value == null)
				return null;
			if (type.IsEnum)
				return Enum.Parse(type, value, true);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		private static List<string> Split(string text)
		{
			var words = new List<string>();
			var current = new StringBuilder();
			bool quoted = false, any = false;
			foreach (var c in text)
			{
				if (c == '"')
				{
					quoted = !quoted;
					any = true;
				}
				else if (char.IsWhiteSpace(c) && !quoted)
				{
					if (any)
						words.Add(current.ToString());
					current.Clear();
					any = false;
				}
				else
				{
					current.Append(c);
					any = true;
				}
			}
			if (any)
				words.Add(current.ToString());
			return words;
		}
	}
}
