// Stand-in for the Ixtarex engine's workbook Database (native engine library absent): reads .xls workbooks through ExcelDataReader,
// one Table a sheet, the first row naming the columns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixtarex.Engine
{
	public class Database
	{
		public class Table
		{
			public Table(string name, IList<string> columns, IEnumerable<object[]> rows = null)
			{
				Name = name;
				Columns = new List<string>(columns);
				Rows = rows != null ? new List<object[]>(rows) : new List<object[]>();
			}

			public string Name { get; }
			public List<string> Columns { get; }
			public List<object[]> Rows { get; }

			public int GetFieldIndex(string name) => Columns.IndexOf(name);
		}

		private static readonly Dictionary<string, Database> databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

		public Database(string file)
		{
			File = file;
		}

		public string File { get; }
		public Dictionary<string, Table> Tables { get; } = new Dictionary<string, Table>(new SheetNameComparer());
		private CRMDatabaseChanger changer;

		// A changer with other changes than the one before refreshes the tables read from this database.
		public CRMDatabaseChanger Changer
		{
			get => changer;
			set
			{
				bool changed = !Newtonsoft.Json.Linq.JToken.DeepEquals(changer?.Changes, value?.Changes);
				changer = value;
				if (changed)
					ChangerChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler TablesLoaded;
		public event EventHandler ChangerChanged;

		public static Database GetDatabase(string path)
		{
			lock (databases)
			{
				if (!databases.TryGetValue(path, out var database))
				{
					database = new Database(path);
					database.Load();
					databases[path] = database;
				}
				return database;
			}
		}

		private void Load()
		{
			using (var stream = AssetStream.OpenRead(File, false))
			{
				if (!stream.IsOpen)
					Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Warning, $"Database \"{File}\" not found; its tables stay empty.", "Engine");
				else
					Read(stream);
			}
			TablesLoaded?.Invoke(this, EventArgs.Empty);
		}

		private void Read(Stream stream)
		{
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
			using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
			{
				do
				{
					List<string> columns = null;
					var rows = new List<object[]>();
					while (reader.Read())
					{
						if (columns == null)
						{
							columns = new List<string>();
							for (int i = 0; i < reader.FieldCount; i++)
								columns.Add(reader.GetValue(i)?.ToString());
							continue;
						}
						var row = new object[columns.Count];
						var blank = true;
						for (int i = 0; i < row.Length && i < reader.FieldCount; i++)
						{
							row[i] = reader.GetValue(i);
							blank &= row[i] == null;
						}
						if (!blank)
							rows.Add(row);
					}
					Tables[reader.Name] = new Table(reader.Name, columns ?? new List<string>(), rows);
				}
				while (reader.NextResult());
			}
		}
	}

	// A workbook sheet name holds at most 31 characters: a longer table name reads the sheet named by its first 31.
	internal class SheetNameComparer : IEqualityComparer<string>
	{
		private static string Key(string name) => name != null && name.Length > 31 ? name.Substring(0, 31) : name;
		public bool Equals(string a, string b) => string.Equals(Key(a), Key(b));
		public int GetHashCode(string name) => Key(name)?.GetHashCode() ?? 0;
	}

	public class GameParameterSelectorNotFoundException : Exception
	{
		public GameParameterSelectorNotFoundException(string selector) : base($"Game parameter selector \"{selector}\" not found.") { }
	}

	public class CRMDatabaseChanger
	{
		public CRMDatabaseChanger() : this(null) { }

		public CRMDatabaseChanger(Newtonsoft.Json.Linq.JObject changes)
		{
			Changes = changes ?? new Newtonsoft.Json.Linq.JObject();
		}

		public Newtonsoft.Json.Linq.JObject Changes { get; }

		// The table as read through the changes: { table: { row's first cell: { column: value } } }.
		public Database.Table Apply(Database.Table table)
		{
			if (!(Changes[table.Name] is Newtonsoft.Json.Linq.JObject rows))
				return table;
			var changed = new Database.Table(table.Name, table.Columns, table.Rows.Select(row => (object[])row.Clone()));
			foreach (var row in changed.Rows)
				if (row.Length > 0 && rows[Convert.ToString(row[0], System.Globalization.CultureInfo.InvariantCulture)] is Newtonsoft.Json.Linq.JObject cells)
					foreach (var cell in cells)
						if (changed.GetFieldIndex(cell.Key) is int at && at >= 0)
							row[at] = ((Newtonsoft.Json.Linq.JValue)cell.Value).Value;
			return changed;
		}
		public List<TableChanger> TableChangers { get; } = new List<TableChanger>();

		public class TableChanger
		{
			public string TableName { get; set; }
			public List<FieldChanger> FieldChangers { get; } = new List<FieldChanger>();
		}

		public class FieldChanger
		{
			public List<TableCell> TableCells { get; } = new List<TableCell>();
		}

		public class TableCell
		{
			public string CellRefValue { get; set; }
		}
	}
}
