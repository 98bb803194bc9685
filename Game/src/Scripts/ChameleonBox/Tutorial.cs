/*
 * Keeps tutorial settings attached to a tile when it is replaced. When the tile being replaced is
 * this component's own object, every TutorialAffectedTileComponent on it is copied onto the new
 * tile's object. The handler is attached in OnStart and detached in OnStop.
 */
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.ChameleonBox
{
	[Component("Scripts/LevelMechanics/ChameleonBox/Tutorial")]
	public class Tutorial : Component
	{
		private Events.EventManager EventManager => World.GetGlobalComponent<Events.EventManager>();
		
		public override void OnStart()
		{
			EventManager.OnTileReplacing += OnTileReplacing;
		}

		public override void OnStop() => EventManager.OnTileReplacing -= OnTileReplacing;

		private void OnTileReplacing(Tile newTile, Tile tileToReplace)
		{
			// Replacements of other objects are ignored. Only a replacement of the object that
			// carries this component triggers the copy.
			var isComponentOfTutorialAffectedTile = tileToReplace.GameObject == GameObject;
			if (isComponentOfTutorialAffectedTile)
			{
				MoveTutorialAffectedTileComponentsTo(newTile.GameObject);
			}
		}

		private void MoveTutorialAffectedTileComponentsTo(GameObject gameObject)
		{
			var components = GetComponents<TutorialAffectedTileComponent>();
			components.ForEach(component => MoveTutorialAffectedTileComponentTo(component, gameObject));
		}

		/// <summary>
		/// Adds a fresh component to the target object and copies Name, Step, IsTappable,
		/// IsHighlightable and IsHandTarget to it. The source component is left unchanged.
		/// </summary>
		private void MoveTutorialAffectedTileComponentTo(TutorialAffectedTileComponent component, GameObject gameObject)
		{
			var newComponent = gameObject.AddComponent<TutorialAffectedTileComponent>();
			newComponent.Name = component.Name;
			newComponent.Step = component.Step;
			newComponent.IsTappable = component.IsTappable;
			newComponent.IsHighlightable = component.IsHighlightable;
			newComponent.IsHandTarget = component.IsHandTarget;
		}
	}
}
