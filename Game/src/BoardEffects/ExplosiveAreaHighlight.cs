/*
 * A tile component that fades a group of area-highlight objects in when its own tile is
 * highlighted, and out when highlighting ends or moves to another tile. OnStart subscribes to the
 * global EventManager's tile-highlighted and highlight-ended events and gathers the highlight
 * objects' sprites. The event handlers only set a fade target and a duration. OnUpdate then steps
 * the fade value each frame, turning the objects on and writing sprite opacity while the value is
 * above zero. OnDestroy unsubscribes.
 */
using Game.Scripts;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.BoardEffects
{
	public class ExplosiveAreaHighlight : Component
	{
		public float ExplosionHighlightShowTime { get; set; } = 0.2f;
		public float ExplosionHighlightHideTime { get; set; } = 0.1f;

		public List<GameObject> ExplosionAreaHighlight { get; set; } = new List<GameObject>();
		public float OpacityTarget { get; set; } = 0.6f;

		private bool isExplosionHighlightAnimating = false;
		private List<SpriteComponent> areaHighlightSprites = new List<SpriteComponent>();
		private float currentFadeValue = 0f;
		private float currentFadeTarget = 0f;
		private float currentFadeTime = 0f;
		private Tile tile;

		public override void OnStart()
		{
			tile = GetComponent<Tile>();

			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnTileHighlighted += OnHighlightStart;

			EventManager eventManagerHL = World.GetGlobalComponent<EventManager>();
			eventManagerHL.OnHighlightEnded += OnHighlightOver;

			// Sprites are gathered once here, so objects added to ExplosionAreaHighlight after
			// start are enabled and disabled but never faded.
			areaHighlightSprites = ExplosionAreaHighlight.SelectMany(highlight => highlight.AllComponents.OfType<SpriteComponent>()).ToList();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if (isExplosionHighlightAnimating)
			{
				// The step is the share of a full 0-to-1 fade covered this frame, signed toward
				// the target. With fade time 0.2 and a 0.05 s frame, the step is 0.25, so a fade
				// from 0 to 0.6 goes 0.25, 0.5, then snaps to 0.6.
				float timeLeftToAnimate = World.DeltaTime.Seconds / currentFadeTime * (currentFadeTarget - currentFadeValue > 0 ? 1.0f : -1.0f);

				// Snapping when the remaining gap fits in one step keeps the value from
				// overshooting and ends the animation.
				if (GameMath.Abs(currentFadeTarget - currentFadeValue) <= GameMath.Abs(timeLeftToAnimate))
				{
					currentFadeValue = currentFadeTarget;
					isExplosionHighlightAnimating = false;
				}
				else
				{
					currentFadeValue += timeLeftToAnimate;
				}

				if (currentFadeValue > 0f)
				{
					ExplosionAreaHighlight.ForEach(obj => obj.Enabled = true);	
					// The fade value is passed as the posted argument, and destroyed sprites are
					// skipped.
					World.RenderContext.Post(value => areaHighlightSprites.Where(sprite => !sprite.Destroyed).ForEach(sprite => sprite.Opacity = (float)value), currentFadeValue);
				}
				else
				{
					ExplosionAreaHighlight.ForEach(obj => obj.Enabled = false);
				}
			}
		}

		private void OnHighlightOver()
		{
			isExplosionHighlightAnimating = true;
			currentFadeTime = ExplosionHighlightHideTime;
			currentFadeTarget = 0;
			return;
		}

		private void OnHighlightStart(Tile tile)
		{
			// The event reaches every tile's component, so all tiles other than the highlighted
			// one fade out.
			if (tile == this.tile)
			{
				// Tiles inside a power-up combo cluster show no area highlight.
				bool isInExplosion = World.GetGlobalComponent<Clusterizer>().PowerupComboClusters.Any(cluster => cluster.TilesInCluster.Contains(tile));
				if(!isInExplosion)
				{
					isExplosionHighlightAnimating = true;
					currentFadeTime = ExplosionHighlightShowTime;
					currentFadeTarget = OpacityTarget;
				}
			}
			else
			{
				OnHighlightOver();
			}
			return;
		}

		protected override void OnDestroy()
		{
			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			if (eventManager != null)
			{
				eventManager.OnTileHighlighted -= OnHighlightStart;
				eventManager.OnHighlightEnded -= OnHighlightOver;
			}
		}
	}
}
