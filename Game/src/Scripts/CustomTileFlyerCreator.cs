/*
 * Starts the collection animation for this object's Tile. It fills the tile's flyer override with
 * the item's template, a start at this object and a target, then creates the flyer and raises the
 * animation-started event, while the flyer's completion raises the matching completed event.
 */
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.DataTables;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Ixtarex.Templates;

namespace Game.Scripts
{
	[Ixtarex.Engine.Component("Scripts/CustomTileFlyerCreator", false)]
	public class CustomTileFlyerCreator : Component
	{
		public Tile Tile { get; set; }
		
		public void CreateCustomFlyer()
		{
			var eventManager = World.GetGlobalComponent<Game.Scripts.Events.EventManager>();
			var level = World.GetGlobalComponent<Level>();
			var tag = Tile.Tag;
			var itemData = World.GetGlobalComponent<ItemDataTable>().Items[tag];
			var flyerParams = Tile.FlyerParamsOverride;
			
			flyerParams.TemplateFilename = itemData.FlyerTemplate;
			flyerParams.StartPosition = new Game.Flyer.FlyerPosition(GameObject);
			flyerParams.TargetPosition = new Game.Flyer.FlyerPosition(tag);
			flyerParams.OnComplete = () =>
			{
				eventManager.OnTileCollectionAnimationComplete?.Invoke(tag);
			};
			// If the level has a board condition for this tag, the first one's FlyerTarget
			// replaces the tag-based target, or its own object when FlyerTarget is null.
			var conditions = level.GetBoardConditions(tag);
			if(conditions.Any())
			{
				var tileCollectionCondition = conditions.FirstOrDefault();
				if(tileCollectionCondition != null)
				{
					flyerParams.TargetPosition = new Game.Flyer.FlyerPosition(tileCollectionCondition.FlyerTarget ?? tileCollectionCondition.GameObject);
				}
			}
			eventManager.CreateFlyer?.Invoke(flyerParams, null);
			eventManager.OnTileCollectionAnimationStarted?.Invoke(tag);
		}
	}
}
