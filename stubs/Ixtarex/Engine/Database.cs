// Stand-in for the Ixtarex engine's workbook Database (native engine library absent; no .xls reader is served here).
using System;
using System.Collections.Generic;
using System.IO;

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
		public Dictionary<string, Table> Tables { get; } = new Dictionary<string, Table>();
		public CRMDatabaseChanger Changer { get; set; }

		public event EventHandler TablesLoaded;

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
			if (!GlfStream.Exists(File))
				Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Warning, $"Database \"{File}\" not found; its tables stay empty.", "Engine");
			else
				Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Warning, $"No workbook reader for \"{Path.GetExtension(File)}\"; tables of \"{File}\" stay empty.", "Engine");
			TablesLoaded?.Invoke(this, EventArgs.Empty);
		}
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
