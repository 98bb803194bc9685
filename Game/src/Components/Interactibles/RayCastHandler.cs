using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Game.Scripts;
using Game.Utils;

namespace Game.Components.Interactibles
{
    public class RayCastHandler : Component
	{
		public Task<bool> RayCastInteractibles(Line3 touchRay)
		{
			var tappables = World.EnumerateActiveComponents<ITappable>();
			
			return GameApplication.Instance.RenderContext.PostAsync(() =>
			{
				// Go through all the ITappable interfaces of components and test their geometry
				// with the camera ray
				foreach(var tappable in tappables)
				{
					// The tappable is hit when any live, non-editor mesh collider on its object
					// meets the ray.
					var isHit = (tappable as Component).GameObject.AllComponents.OfType<LegacyMeshColliderComponent>().Where(collider => !collider.Destroyed && !collider.IsEditorOnly()
																																		  && collider.CollideClosestWithLine(touchRay, CollisionMask.All).Collided).Any();
					if (isHit)
					{
						// The tap is posted back to the game context because this loop runs on the
						// render context.
						GameApplication.Instance.Context.Post(_ =>
						{
							tappable.Tap();
						}, this);
						// Only the first hit in enumeration order is tapped, not the nearest one.
						return true;
					}
				}
	
				return false;
			});
		}

		public Task<Poi> RayCastPOIs(Line3 touchRay)
		{
			var pois = World.GetGlobalComponent<MainMenuLogic>().Map.CurrentLocation.Pois;
			return GameApplication.Instance.RenderContext.PostAsync(() =>
			{
				foreach (var poi in pois)
				{
					// A poi counts as touched if either its POI node or its character node is hit.
					var activeNodes = new[] { poi.POINode, poi.CharacterNode };
					if (activeNodes.Any(node => node.AllComponents
						.OfType<LegacyMeshColliderComponent>()
						.Where(collider => !collider.Destroyed && !collider.IsEditorOnly() && collider.CollideClosestWithLine(touchRay, CollisionMask.All).Collided)
						.Any())) 
					{
						return poi;
					}
				}
				return null;
			});
		}

		public static Task<GameObject> FindTouchedGameObject(Line3 touchRay, IEnumerable<LegacyColliderComponent> colliders)
		{
			// With no colliders this returns a null task rather than a completed one, so callers
			// must check for null before awaiting.
			if (!colliders.Any())
			{
				return null;
			}

			return GameApplication.Instance.RenderContext.PostAsync(() =>
			{
				var touchedCollisions = colliders
					.Where(collider => !collider.Destroyed && !collider.IsEditorOnly())
					.Select(collider => collider.CollideClosestWithLine(touchRay, CollisionMask.All))
					.Where(collision => collision.Collided);
				if(touchedCollisions.Any())
				{
					// Several colliders can meet the ray; the one whose collision point is closest
					// to the ray's start wins.
					var nearestHit = touchedCollisions.MinBy(x => (x.CollisionPoint - touchRay.Start).LengthSq);
					var touchedNode = nearestHit.Collider.GameObject;

					// There's no point in enabling/disabling the point of interest without the context, so we aim at whole creature
					return touchedNode.Parents.FirstOrDefault(p => p.IsColladaRoot());
				}
				
				return null;
			});
		}
	}
}
