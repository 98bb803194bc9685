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
				if (Database != null)
					Database.ChangerChanged -= Database_ChangerChanged;
				Database = string.IsNullOrEmpty(value) ? null : Database.GetDatabase(value);
				if (Database != null)
					Database.ChangerChanged += Database_ChangerChanged;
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
				table.Load(Database.Changer?.Apply(source) ?? source);
			return table;
		}

		protected virtual void OnTableRefreshed() { }

		private void Database_ChangerChanged(object sender, System.EventArgs e)
		{
			if (!Destroyed)
				OnTableRefreshed();
		}
	}
}
