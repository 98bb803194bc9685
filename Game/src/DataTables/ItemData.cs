/*
 * Describes item rows with template file names, editor and spawner flags and an ItemType, plus a
 * row type that pairs an Id with a simplified mesh template.
 */
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
    public class ItemData : GenericElement<string>
	{
		public string Id { get; set; }
		public string TemplateFilename { get; set; }
		public string MeshTemplate { get; set; }
		public string FlyerTemplate { get; set; }
		public string BoardFlyerTemplate { get; set; }
		public string RequirementIconOverride { get; set; }

		public bool EnabledInEditor { get; set; }
		public bool EnabledInSpawner { get; set; }

		public ItemType Type { get; set; }

		/// <summary>
		/// Falls back to FlyerTemplate when BoardFlyerTemplate is null or empty, so a row needs its
		/// own board flyer only when it differs.
		/// </summary>
		internal string GetBoardFlyerTemplate()
		{
			return string.IsNullOrEmpty(BoardFlyerTemplate) ? FlyerTemplate : BoardFlyerTemplate;
		}
	}
	
	public class ItemSimplifiedMeshData : GenericElement<string>
	{
		public string Id { get; set; }
		public string SimplifiedMeshTemplate { get; set; }
	}
}
