/*
 * Builds two lookups on each refresh. Templates maps keys from the "DLCs" table, with backslashes
 * and forward slashes treated alike. Dependencies holds one entry per row of the "Dependencies"
 * table, each with its full transitive list of required DLCs.
 */
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;

namespace Game.DataTables
{
    public class DLCData : GenericElement<string>
	{
		public string Id {get;set;}
		public string RequiredDLC { get; set; }
		public string Placeholder { get; set; }
	}

	public class DLCDependency : GenericElement<string>
	{
		public string Id { get; set;}
		public List<string> Dependencies { get; set; }
		public DLCPriority Priority { get; set; }
	}

	public class DLCDataTable : CrmTableComponent, IFastAccess
    {
		public  static DLCDataTable Instance => GameApplication.Instance.World.GetGlobalComponent<DLCDataTable>();

        public Dictionary<string, DLCData> Templates { get; private set; }
		public List<DLCDependency> Dependencies { get; private set; }

		protected override void OnTableRefreshed()
		{
			// Add throws on duplicate keys, and under PathComparer keys that differ only in slash
			// direction count as duplicates.
			Templates = new Dictionary<string, DLCData>(new PathComparer());
			foreach (var entry in GetTable<GenericTable<string, DLCData>>("DLCs").Table)
			{
				Templates.Add(entry.Key, entry.Value);
			}

			// Created before the loop because FindDependencyForDLC searches it for rows already
			// resolved in this refresh.
			Dependencies = new List<DLCDependency>();
			foreach (var row in GetTable<GenericListTable<DLCDependency>>("Dependencies").Table)
			{
				Dependencies.Add(new DLCDependency
				{
					Id = row.Id,
					Dependencies = FindDependencyForDLC(row.Id).ToList(),
					Priority = row.Priority
				});
			}
		}
		/// <summary>
		/// For example, if A lists B and B lists C, resolving A finds [B], then resolves B to [C],
		/// and returns [B, C]. Distinct drops repeats and empty names are skipped. An unknown name
		/// logs an error and yields an empty list.
		/// </summary>
		private IEnumerable<string> FindDependencyForDLC(string dlcName)
		{
			List<string> dependencies = Dependencies.FirstOrDefault(dep => dep.Id == dlcName)?.Dependencies;

			if (dependencies == null)
			{
				var dlcDependencies = GetTable<GenericListTable<DLCDependency>>("Dependencies").Table;
				var dlc = dlcDependencies.FirstOrDefault(row => row.Id == dlcName);

				Log?.ErrorWhen(dlc == null, "Invalid DLCName in DLC.xls / Dependencies! " + dlcName);

				IEnumerable<string> directDependencies = dlc?.Dependencies.Where(d => !string.IsNullOrEmpty(d)) ?? Enumerable.Empty<string>();
				dependencies = directDependencies.Concat(directDependencies.SelectMany(FindDependencyForDLC)).Distinct().ToList();
			}

			return dependencies;
		}

		private class PathComparer : IEqualityComparer<string>
		{
			public bool Equals(string x, string y)
			{
				// "a\b" and "a/b" compare equal; otherwise the comparison is case-sensitive.
				return string.Equals(x.Replace("\\", "/"), y.Replace("\\", "/"));
			}

			public int GetHashCode(string obj)
			{
				// Hashes the same normalized form, so strings that Equals matches land in the same
				// bucket.
				return obj.Replace("\\", "/").GetHashCode();
			}
		}
	}
}
