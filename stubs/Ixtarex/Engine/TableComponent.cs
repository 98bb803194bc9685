// Stand-in for the Ixtarex engine's TableComponent (native engine library absent).
using Ixtarex.Engine.TableLoader;

namespace Ixtarex.Engine
{
	public class TableComponent : Component
	{
		private string databasePath;

		public string DatabasePath
		{
			get => databasePath;
			set
			{
				databasePath = value;
				Database = string.IsNullOrEmpty(value) ? null : Database.GetDatabase(value);
				OnTableRefreshed();
			}
		}

		public Database Database { get; private set; }

		public System.Collections.Generic.IReadOnlyDictionary<string, Database.Table> Table_Values =>
			Database?.Tables ?? new System.Collections.Generic.Dictionary<string, Database.Table>();

		public T GetTable<T>(string sheet) where T : TableBase, new()
		{
			var table = new T();
			if (Database != null && sheet != null && Database.Tables.TryGetValue(sheet, out var source))
				table.Load(source);
			return table;
		}

		protected virtual void OnTableRefreshed() { }
	}
}
