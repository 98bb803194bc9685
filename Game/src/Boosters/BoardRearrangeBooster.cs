/*
 * Drives a one-shot board shuffle booster. Activate checks that an item is held, or that infinite
 * use is allowed, and darkens the background. MoveTo records where the player points. Use then
 * checks that the point lies in the level's safe area, spends one item, saves, plays a sound,
 * starts the rearrange and deactivates. The shuffle itself runs later: RearrangeBoard collects
 * changes from the OrderedShuffle on the same object, blocks input, spawns the wand VFX and starts
 * a coroutine that waits two seconds before passing the changes to the IShuffleAnimator. Input
 * stays blocked until the VFX animator reports its clipEnd event.
 */
using System.Collections;
using System.Linq;
using Game.Boosters;
using Game.BoardEffects;
using Game.Components;
using Game.Inventories;
using Game.Items;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Shuffling;
using Game.Scripts.Shuffling.ShuffleMethods;
using Game.Tutorials;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using System;
using System.Collections.Generic;
using Ixtarex.VSS;

namespace Game.Boosters
{
	public class BoardRearrangeBooster : Component, IFastAccess
	{
		public Component ShuffleMethod { get; set; }
		public Component ShuffleAnimator { get; set; }


		/// <summary>
		/// Debug switch; when true, IsBoosterLocked reports unlocked whatever the unlock level is.
		/// </summary>
		[Debug("Debug")]
		public static bool EnableRearrangeButton { get; set; } = false;
		public event Action OnRearrangeBoosterDeactivated;
		private readonly string animationTemplate = "Templates/MagicWand_Booster.tx";
		private const string RearrangeBoosterTutorialLevelName = "BoardRearrangeTuto";

		/// <summary>
		/// Set when a shuffle starts and kept until the VFX clip ends; null while no block is held.
		/// </summary>
		private InputBlockScope inputBlock = null;
		/// <summary>
		/// Stays null until MoveTo is called, and CanShuffle refuses to shuffle while it is null.
		/// </summary>
		private Vector3? currentPosition = null;

		private Time shuffleDelay => Time.FromSeconds(2);

		public static int? UnlockLevel => BoosterLocker.GetUnlockLevel(RearrangeBoosterTutorialLevelName);
		public static bool IsBoosterLocked => EnableRearrangeButton ? false : BoosterLocker.IsBoosterLocked(UnlockLevel);
		public bool IsInfiniteAllowed { get; set; } = false;
		public bool IsActive { get; private set; } = false;
		public string RearrangeItemId => BoosterType.BoosterRearrange.ToString();

		private Inventory inventory => World.GetGlobalComponent<Inventory>();

		public bool CanActivate()
		{
			// A null Key means the inventory holds no rearrange item; infinite mode skips that
			// check.
			return inventory.GetKeyValuePair(RearrangeItemId).Key != null || IsInfiniteAllowed;
		}

		public bool Activate()
		{
			IsActive = CanActivate();

			if (IsActive)
			{
				World.GetGlobalComponent<BoardEffectManager>().DarkenBackground();
			}

			return IsActive;
		}

		public void Use()
		{
			if (IsActive && CanShuffle())
			{
				if (!IsInfiniteAllowed)
				{
					KeyValuePair<IInventoryItem, int> pair = inventory.GetKeyValuePair(RearrangeItemId);
					inventory.RemoveItem(pair.Key);
					// Saves right after the removal so the spent item is stored.
					World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
				}

				World.GetGlobalComponent<EventManager>().OnBoosterUsed?.Invoke(BoosterType.BoosterRearrange);

				var actor = World.GetGlobalComponent<AudioGlobalActorComponent>();
				if (actor != null)
				{
					actor.StartAction("sfx_ui_booster_rearrange");
				}

				RearrangeBoard();
				// Deactivate runs as soon as the shuffle is started, so the background is
				// undarkened while the delayed shuffle and VFX still play.
				Deactivate();
			}
		}

		private bool CanShuffle()
		{
			var level = World.GetGlobalComponent<Scripts.Level>();
			// The z of the position is set to 0 before the SafeArea test. A shuffle is also
			// refused while GameLogic is placing boosters, unless the current tutorial says it
			// cannot generate boosters; with no tutorial, the ?? true lets placement block it.
			return currentPosition.HasValue
				&& level.SafeArea.Contains(currentPosition.Value.WithZ(0))
				&& !(World.GetGlobalComponent<GameLogic>().BoosterPlacementInProgress && (World.GetGlobalComponent<TutorialManager>().CurrentTutorial?.CanGenerateBoosters ?? true));
		}

		private void RearrangeBoard()
		{
			var level = World.GetGlobalComponent<Scripts.Level>();
			// Single throws unless exactly one OrderedShuffle sits on this GameObject.
			var shuffleMethod = GameObject.Components.OfType<OrderedShuffle>().Single();
			var tilesInSafeArea = level.TilesOnStageInSafeArea.Where(tile => tile.Shuffleable);
			if (tilesInSafeArea.Any())
			{
				var changes = shuffleMethod.CollectChanges(tilesInSafeArea);
				// With no shuffleable tiles or no changes, no input block, VFX or coroutine is
				// created, yet the activated event below still fires.
				if (changes.Count > 0)
				{
					inputBlock = World.GetGlobalComponent<InputHandler>().BlockInput("BoardRearrangeBooster");
					ShowAnimation(level.SafeArea.Center);
					GameObject.AddComponent<Scripts.Coroutine>(TryShuffle(changes));
				}
			}

			World.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeActivated?.Invoke();
		}

		public void MoveTo(Vector3 position)
		{
			currentPosition = position;
		}

		private IEnumerator TryShuffle(Dictionary<Tile, ShuffleChange> changes)
		{
			World world = GameApplication.Instance.World;
			// The wait is measured in world TotalTime, so the two-second delay follows world time
			// rather than a frame count.
			Time endTime = world.TotalTime + shuffleDelay;

			while (world.TotalTime < endTime)
			{
				yield return null;
			}

			// Looked up after the wait; Single requires exactly one IShuffleAnimator on this
			// object.
			var shuffleAnimator = GameObject.Components.OfType<IShuffleAnimator>().Single();
			shuffleAnimator.Shuffle(changes);
		}

		private void ShowAnimation(Vector3 center)
		{
			World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(animationTemplate, center, (impactVfxObj) => {

				EmbeddedAnimatorComponent component = impactVfxObj?.GetComponent<EmbeddedAnimatorComponent>();
				if (component != null)
				{
					// The handler is attached to the spawned VFX's animator and removes itself on
					// clipEnd.
					component.EventHandlers += BoardRearrangeBooster_EventHandlers;
				}
			});
		}

		private void BoardRearrangeBooster_EventHandlers(object sender, AnimatorEventArgs e)
		{
			if (e.Name == "clipEnd")
			{
				// The cast expects the sender to be the VFX GameObject whose animator was hooked
				// in ShowAnimation.
				EmbeddedAnimatorComponent component = ((GameObject)sender).GetComponent<EmbeddedAnimatorComponent>();
				component.EventHandlers -= BoardRearrangeBooster_EventHandlers;

				World.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeFinished?.Invoke();

				// Releases the block taken in RearrangeBoard; clearing the field keeps a later
				// call from disposing the same scope again.
				inputBlock?.Dispose();
				inputBlock = null;
			}
		}

		public void Deactivate()
		{
			IsActive = false;
			World.GetGlobalComponent<BoardEffectManager>().UndarkenBackground();
			OnRearrangeBoosterDeactivated?.Invoke();
		}
	}
}
