/*
 * A placeholder tile that builds a real tile from the data chosen by GetTileData, which subclasses
 * override. The new tile takes over the placeholder's attachments and tutorial marker. While
 * started, the placeholder counts as one collectable under its tag.
 */
using System.Collections.Generic;
using Game.Components;
using Game.DataTables;
using Game.Scripts.BoardElements;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Templates;

namespace Game.Scripts {

	[Component("Scripts/JokerTile",false)]
	public class JokerTile : Component, ICollectable, IRopable, ITemplatable {

		[FastField] public List<Attachment> Attachments { get; set; } = new List<Attachment>();
		[FastField] public string Tag { get; private set; }
		[FastField] public int CollectValue => 1;
		[FastField] public string AttachmentsTemplatePropertyName => "Attachments";

		protected override void OnCreate() {
			// If there is no Tag component, the object's name is used as the tag.
			Tag = GetComponent<Tag>()?.TagName ?? Name;

			// The placeholder's Mesh child is kept only in the editor.
			if (!MainLoop.IsEditor) {
				var joker = GameObject.GetChildByName("Mesh", false);
				joker?.Destroy();
			}
		}

		public virtual GameObject GetTileObject() {
			GameObject result = null;

			var tileData = GetTileData();

			result = World.CreateObjectFromFile(tileData.TemplateFilename);

			result.GetComponent<Tile>().Attach(Attachments);

			// Copies the tutorial marker so the new tile is treated the same way.
			if (GetComponent<TutorialAffectedTileComponent>() != null) {
				result.AddComponent<TutorialAffectedTileComponent>();
			}

			return result;
		}

		public virtual ItemData GetTileData() => JokerDataFactory.GetJokerData();

		public override void OnStart() {
			// The +1 sent here and the -1 sent in OnStop cancel out once the tile stops.
			World.GetGlobalComponent<EventManager>().OnCollectValueChanged?.Invoke(Tag, CollectValue);
		}

		public override void OnStop() {
			World.GetGlobalComponent<EventManager>().OnCollectValueChanged?.Invoke(Tag, -CollectValue);
		}
	}
}
