// Part of the game server stand-in: reads the design workbooks (Data/Design/*.xls) it answers from, sheet by sheet,
// the first row of a sheet naming its columns (as the game's table classes name their members).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace Server
{
	public sealed class Workbook
	{
		static Workbook() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		readonly Dictionary<string, List<Dictionary<string, object>>> sheets = new Dictionary<string, List<Dictionary<string, object>>>();

		// An absent file gives an empty workbook.
		public static Workbook Load(string path)
		{
			var workbook = new Workbook();
			if (!File.Exists(path))
				return workbook;
			using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = ExcelReaderFactory.CreateReader(stream))
			{
				do
				{
					var rows = new List<Dictionary<string, object>>();
					string[] header = null;
					while (reader.Read())
					{
						if (header == null)
						{
							header = new string[reader.FieldCount];
							for (int i = 0; i < header.Length; i++)
								header[i] = reader.GetValue(i)?.ToString();
							continue;
						}
						var row = new Dictionary<string, object>();
						for (int i = 0; i < header.Length && i < reader.FieldCount; i++)
							if (!string.IsNullOrEmpty(header[i]) && reader.GetValue(i) != null)
								row[header[i]] = reader.GetValue(i);
						if (row.Count > 0)
							rows.Add(row);
					}
					workbook.sheets[reader.Name] = rows;
				} while (reader.NextResult());
			}
			return workbook;
		}

		public bool HasSheet(string name) => sheets.ContainsKey(name);

		public IReadOnlyList<Dictionary<string, object>> Sheet(string name) =>
			sheets.TryGetValue(name, out var rows) ? rows : Array.Empty<Dictionary<string, object>>();

		public static string Text(Dictionary<string, object> row, string column) =>
			row.TryGetValue(column, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";

		public static double Number(Dictionary<string, object> row, string column)
		{
			if (!row.TryGetValue(column, out var value))
				return 0;
			if (value is IConvertible && !(value is string))
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			return double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;
		}
	}
}
