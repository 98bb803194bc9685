using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.BoardEffects;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Characters.Animators
{
    /// <summary>
    /// Character animation controller that, on skill use, highlights all tiles in the target cluster and
    /// then teleports to every tile one by one.
    /// </summary>
    [Component("Animations/CharacterAnimationController/Genie")]
	public class GenieAnimationController : CharacterAnimationController
	{
		private Queue<Tile> targets = new Queue<Tile>();
		/// <summary>
		/// Caches the first spawned effect's scale so repeated mirroring multiplies from the
		/// unflipped value instead of compounding flips.
		/// </summary>
		private Vector3? originalScale = null;

		public float DistanceFromTarget { get; set; } = 20;
		public float MagicOffsetY { get; set; } = 2.5f;

        protected override void OnSkillClusterActivated(Scripts.TapLogic.Cluster cluster)
        {
			var _eventManager = World.GetGlobalComponent<EventManager>();
			_eventManager.OnSkillOver += OnSkillOver;
			_eventManager.OnTileAdded += OnTileAdded;

			HighlightTiles(cluster);
			SetTargets(cluster);
        }

		private void OnSkillOver()
		{
			var _eventManager = World.GetGlobalComponent<EventManager>();
			_eventManager.OnTileAdded -= OnTileAdded;
			_eventManager.OnSkillOver -= OnSkillOver;
		}

		private void OnTileAdded(Tile tile)
		{
			BoardEffectManager _boardEffectManager = World.GetGlobalComponent<BoardEffectManager>();
			_boardEffectManager.HighlightSkillTile(tile);
		}

		private void DoMagic()
		{
			if (targets.Any())
			{
				Tile target = targets.Dequeue();

				// Teleport to target position
				Vector3 destination = TargetDestinationAbsolute = target.GameObject.WorldPosition.WithZ(GameObject.WorldPosition.Z);

				// Get the fx position
				Vector3 fxWorldPos = destination;

				// Figure out if the skill target is on the left side of the level or the right side of the level.
				CullMode cullMode;
				Vector3 destinationLocalScale;
				// A tile at X = 0 counts as the left side, so the effect is pushed right and
				// mirrored.
				if (fxWorldPos.X <= 0)
                {
					// Move the vfx a little bit away from the tray by rotating it 180 degrees
					fxWorldPos.X += DistanceFromTarget;
					cullMode = CullMode.Front;
					// The X flip reverses winding, so the cull mode is swapped to match or the
					// faces would be culled away.
					destinationLocalScale = new Vector3(-1, 1, 1);
				}
                else
                {
					fxWorldPos.X -= DistanceFromTarget;
					cullMode = CullMode.Back;
					destinationLocalScale = new Vector3(1, 1, 1);
				}

				fxWorldPos.Y += MagicOffsetY;	// Offset Y a little so the FX appears in the middle of the tile

				// Nothing is spawned if no CreateVFX handler is registered; the callback runs on
				// the created object.
				World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(
					CharacterSkill.SkillParticleTemplateName,
					fxWorldPos,
					(vfxObject) =>
					{
						if (!originalScale.HasValue)
						{
							originalScale = vfxObject.LocalScale;
						}
						vfxObject.LocalScale = destinationLocalScale * originalScale.Value;

						// Top and bottom polygon, unnecessary as they are 1 poly anyway
						vfxObject.EnumerateMaterialComponents().ForEach((mat) =>
						{
							// Materials with no culling are left untouched; only one-sided
							// materials need the swap.
							if(mat.CullMode == CullMode.Back ||
							mat.CullMode == CullMode.Front)
							{
								mat.CullMode = cullMode;
							}
						});
					}
				);
			}
		}

		private void SetTargets(Scripts.TapLogic.Cluster cluster)
		{
			targets.Clear();

			// Effects follow collection order, one per "magic" event; extra events after the queue
			// empties do nothing.
			foreach (var element in cluster.OrderBy(e => e.CollectionDelay))
			{
				targets.Enqueue(element.Tile);
			}
		}

		protected override void Animator_EventHandlers(object sender, AnimatorEventArgs e)
		{
			base.Animator_EventHandlers(sender, e);
			switch (e.Name)
			{
				case "magic":
					DoMagic();
					break;
			}
		}
	}
}
