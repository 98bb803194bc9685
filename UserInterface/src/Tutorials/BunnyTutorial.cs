/*
 * Runs a scripted tutorial for a level with critters. It waits for stage transitions, limits taps
 * to highlighted tiles marked by a hole sprite and a pointing hand, shows speech bubbles beside
 * the HUD skill display, and reacts to whether the player hits a critter while it is jumping.
 * StartStep subscribes a step's handlers and EndStep removes them, and the handlers move the
 * sequence on with GoToNextStep or GoToStep. tapLogic is fetched only in
 * WaitForFirstStageTransition and later steps dereference it, so the sequence must begin there.
 * currentlyHitCritter carries the last hit critter from BunnyGotHit into the second-critter steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Critter;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;
using GameVector2 = Ixtarex.Engine.Vector2;
using GameColor = Ixtarex.Engine.Color;

namespace UserInterface.Tutorials
{
	public class BunnyTutorial : TutorialBase<BunnyTutorial.Step>
	{
		/// <summary>
		/// Fetched in WaitForFirstStageTransition and reused by every later step that enables or
		/// restricts tapping.
		/// </summary>
		private FreeBlastTapLogic tapLogic;
		/// <summary>
		/// Created by ShowTapOnBalls and removed, disposed and nulled in EndStep of the two tap
		/// steps, so it exists only while one of those steps is active.
		/// </summary>
		private Sprite hole;
		/// <summary>
		/// Builds a new list on every read, so subscriptions made in one step and removals made in
		/// another act on whichever critters are active at that moment.
		/// </summary>
		protected List<Critter> CurrentCritters =>
			Root.Instance.Stage.World.EnumerateActiveComponents<Critter>()?.ToList();
		
		/// <summary>
		/// Delay handed to the WaitForSomeAction coroutine after the stage transition, before the
		/// jelly message.
		/// </summary>
		private readonly Ixtarex.Engine.Time waitAfterStageTransition = Ixtarex.Engine.Time.FromSeconds(1.5f);
		/// <summary>
		/// Delay handed to the WaitForSomeAction coroutine between the first cluster tap and the
		/// first critter message, while taps stay disabled.
		/// </summary>
		private readonly Ixtarex.Engine.Time waitForJump = Ixtarex.Engine.Time.FromSeconds(0.5f);
		
		public override string ID => UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BunnyTuto);
		
		/// <summary>
		/// Most steps advance with GoToNextStep. BunnyGotHit, BunnyDestroying and
		/// WaitForHittingSecondBunny jump directly to WaitForHittingSecondBunny or FreePlay.
		/// </summary>
		public enum Step : int
		{
			WaitForFirstStageTransition,
			ShowTapOnBalls,
			WaitForJump,
			ShowMessageAfterTap,
			ShowTapOnBallsSecond,
			WaitForSecondStageTransition,
			WaitForThirdStageTransition,
			WaitForStageTransition,
			ShowMessageWithJellies,
			WaitForHittingBunny,
			WaitForNotHittingBunny,
			ShowReminderMessage,
			WaitForHittingSecondBunny,
			WaitForNotHittingSecondBunny,
			ShowSecondReminderMessage,
			FreePlay,
			LevelEndSequence,
			Finished,
		}

		public BunnyTutorial()
		{
			// Boosters stay off until WaitForSecondStageTransition switches them on.
			CanGenerateBoosters = false;
		}

		protected override void OnStart()
		{
			// Closing the level intro or the level cancels the tutorial; OnStop removes both
			// handlers again.
			Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed += CancelTutorial;
			Root.GetGlobalComponent<EventManager>().OnLevelClosed += CancelTutorial;
		}
		
		protected override void OnStop()
		{
			Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed -= CancelTutorial;
			Root.GetGlobalComponent<EventManager>().OnLevelClosed -= CancelTutorial;
		}

		protected override void StartStep(Step step)
		{
			switch (step)
			{
				case Step.WaitForFirstStageTransition:
					// Pausing stays disabled until FreePlay turns it back on.
					PauseEnabled = false;
					
					Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep;
					tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
					// Taps are blocked until ShowTapOnBalls enables them with its tile
					// restriction.
					tapLogic.Enabled = false;
					break;
				case Step.ShowTapOnBalls:
					ShowTapOnBalls("Tutorial.Bunny_Tuto_1", 1);
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogShown,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ShownFirstActionableDialog
					});
					break;
				case Step.WaitForJump:
					tapLogic.Enabled = false;
					Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitForJump));
					break;
				case Step.ShowMessageAfterTap:
					ShowMessageWithBunny("Tutorial.Bunny_Tuto_2", null);
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogShown,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ShownFirstInformationalDialog
					});
					break;
				case Step.ShowTapOnBallsSecond:
					ShowTapOnBalls("Tutorial.Bunny_Tuto_3", 2);
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogShown,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ShownSecondActionableDialog
					});
					break;
				case Step.WaitForSecondStageTransition:
				case Step.WaitForThirdStageTransition:
					// Both steps fall through to the same wait. Each step consumes one stage
					// transition, and EndStep unsubscribes GoToNextStep.
					CanGenerateBoosters = true;
					Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep;
					break;
				case Step.WaitForStageTransition:
					tapLogic.Enabled = false;
					Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitAfterStageTransition));
					break;
				case Step.ShowMessageWithJellies:
					ShowMessageWithBunny("Tutorial.Bunny_Tuto_4", "Jelly");
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogShown,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ShownSecondInformationalDialog
					});
					// Stays subscribed through the critter steps and is removed only when FreePlay
					// ends.
					Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFailed;
					break;
				
				case Step.WaitForHittingBunny:
					// Any active critter can count as the first hit; BunnyGotHit decides which
					// step follows.
					CurrentCritters.ForEach(critter => critter.OnCritterGotHit += BunnyGotHit);
					break;
				case Step.WaitForNotHittingBunny:
					// Reached only after a critter was hit while jumping. The step ends when a
					// critter jumps or is destroyed.
					CurrentCritters.ForEach(critter => critter.OnCrittedJumped += BunnyJumped);
					CurrentCritters.ForEach(critter => critter.Destroying += BunnyDestroying);
					break;
				case Step.ShowReminderMessage:
				case Step.ShowSecondReminderMessage:
					ShowMessageWithBunny("Tutorial.Bunny_Tuto_5", null);
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogShown,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ShownThirdInformationalDialog
					});
					break;
				case Step.WaitForHittingSecondBunny:
					// Without critters, or without a critter other than the one already hit, there
					// is nothing to teach, so the sequence skips to free play.
					if (CurrentCritters.Count == 0)
					{
						GoToStep(Step.FreePlay);
					}
					else
					{
						Critter critter = CurrentCritters.Find(x => x != currentlyHitCritter);
						if (critter == null)
						{
							GoToStep(Step.FreePlay);
						}
						else
						{
							critter.OnCritterGotHit += BunnyGotHit;
						}
					}
					break;
				case Step.WaitForNotHittingSecondBunny:
					// Listens only on the critter that was hit while jumping.
					CurrentCritters.Find(x => x == currentlyHitCritter).OnCrittedJumped += BunnyJumped;
					CurrentCritters.Find(x => x == currentlyHitCritter).Destroying += BunnyDestroying;
					break;
				case Step.FreePlay:
					PauseEnabled = true;
					BoostersEnabled = true;
					// Free play lasts until GameLogic reports that the level is ending.
					Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
					break;
				case Step.LevelEndSequence:
					Root.GetGlobalComponent<EventManager>().OnLevelFinished += GoToNextStep;
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Whenever a watched critter is destroyed, the tutorial goes back to waiting for a hit on
		/// another critter.
		/// </summary>
		private void BunnyDestroying(Component obj)
		{
			GoToStep(Step.WaitForHittingSecondBunny);
		}

		protected override void EndStep(Step step)
		{
			switch (step)
			{
				case Step.WaitForFirstStageTransition:
				case Step.WaitForSecondStageTransition:
				case Step.WaitForThirdStageTransition:
					Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep;
					break;
				case Step.ShowTapOnBalls:
				case Step.ShowTapOnBallsSecond:
					// Undoes ShowTapOnBalls: removes the cluster handler, hides the hand and
					// bubble, and detaches and disposes the hole sprite.
					Root.GetGlobalComponent<EventManager>().OnClusterCollected -= ClusterCollected;
					Tutorial.HideTutorialHand();
					Tutorial.HideTutorialSpeechBubble();
					hole.TouchTap -= GoToNextStep;
					hole.Parent.RemoveChild(hole);
					hole.Dispose();
					hole = null;
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogClosed,
						tutorialProgress = step == Step.ShowTapOnBalls
							? GameTrackingComponent.TutorialProgress.ShownFirstActionableDialog
							: GameTrackingComponent.TutorialProgress.ShownSecondActionableDialog
					});
					break;
				case Step.ShowMessageAfterTap:
					// After the message closes, taps are re-enabled with no tile limit.
					tapLogic.Enabled = true;
					tapLogic.LimitTapToTiles = null;
					
					Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
					
					Tutorial.RestoreCharacter();
					Tutorial.RestoreHighlight();
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogClosed,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ShownFirstInformationalDialog
					});
					break;
				case Step.ShowReminderMessage:
				case Step.ShowSecondReminderMessage:
					tapLogic.Enabled = true;
					tapLogic.LimitTapToTiles = null;
					
					Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
					Tutorial.RestoreCharacter();
					Tutorial.RestoreHighlight();
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogClosed,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ShownThirdInformationalDialog
					});
					break;
				case Step.ShowMessageWithJellies:
					tapLogic.Enabled = true;
					tapLogic.LimitTapToTiles = null;
					
					Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
					Tutorial.RestoreCharacter();
					Tutorial.RestoreHighlight();
					
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialAction = GameTrackingComponent.TutorialAction.DialogClosed,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ShownSecondInformationalDialog
					});
					break;
				case Step.WaitForHittingBunny:
				case Step.WaitForHittingSecondBunny:
					CurrentCritters.ForEach(critter => critter.OnCritterGotHit -= BunnyGotHit);
					break;
				case Step.WaitForNotHittingBunny:
				case Step.WaitForNotHittingSecondBunny:
					// BunnyGotHit is removed here as well because BunnyJumped may have re-added it
					// to a dead critter.
					CurrentCritters.ForEach(critter => critter.OnCritterGotHit -= BunnyGotHit);
					CurrentCritters.ForEach(critter => critter.OnCrittedJumped -= BunnyJumped);
					CurrentCritters.ForEach(critter => critter.Destroying -= BunnyDestroying);
					break;
				case Step.FreePlay:
					Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
					Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFailed;
					break;
				case Step.LevelEndSequence:
					Root.GetGlobalComponent<EventManager>().OnLevelFinished -= GoToNextStep;
					break;
			}
		}
		
		private void ShowTapOnBalls(string textID, int highlightTileStep)
		{
			// Critter tiles are always added to the targets, so the player can tap around them.
			var bunnyTiles = new List<Tile>();
			CurrentCritters.ForEach(critter => bunnyTiles.Add(critter.CurrentTile));
			
			IEnumerable<Tile> tiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
			// Picks the tiles whose TutorialAffectedTileComponent Step matches. For example, with
			// highlightTileStep 1 and no tiles marked 1, the fallback below uses the tiles tagged
			// Jelly.
			var targetTiles = tiles
				.Where(t => t.GetComponent<TutorialAffectedTileComponent>()?.Step == highlightTileStep);

			if (targetTiles.Count() == 0)
			{
				targetTiles = tiles.Where(t => t.Tag == "Jelly");
			}

			// Union drops duplicates and keeps the marked or jelly tiles ahead of the critter
			// tiles.
			targetTiles = targetTiles.Union(bunnyTiles);

			// The hand and hole point at the first target, which is a critter tile only when no
			// marked or jelly tile exists.
			var popTile = targetTiles.First();
			
			// Tiles without the component are highlighted and tappable by default; the component
			// can opt a tile out of either.
			Tutorial.HighlightTiles(targetTiles
				.Where(targetTile => targetTile.GetComponent<TutorialAffectedTileComponent>()?.IsHighlightable ?? true));

			Tutorial.DarkenCharacter();
			tapLogic.LimitTapToTiles = new HashSet<Tile>(
				targetTiles.Where(targetTile => targetTile.GetComponent<TutorialAffectedTileComponent>()?.IsTappable ?? true));
			// Collecting a cluster ends the step through ClusterCollected.
			Root.GetGlobalComponent<EventManager>().OnClusterCollected += ClusterCollected;
			
			GameVector2 tileCenter = Root.Instance.WorldToLocal(popTile.GameObject.WorldPosition);

			// Radius is in Root-local units, because the tile position is converted with
			// WorldToLocal first.
			float holeRadius = 75;
			hole = UITutorialUtils.CreateHoleSprite(tileCenter, holeRadius);
			// The hole ignores the mouse, so taps reach the tiles beneath it.
			hole.MouseEnabled = false;
			Root.Instance.AddChild(hole);
			
			Tutorial.ShowTutorialHandOnMc(hole, 0, false, false, true, popTile);
				
			var bubble = Tutorial.ShowTutorialSpeechBubble(textID, arrowPosition:BubbleArrowPosition.none);
			var ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
			// With the original skill display the bubble is centred on its Y by subtracting half
			// its height; otherwise it takes the skill display's Y directly.
			bubble.Y = IngameHUD.UseOriginalSkillDisplay ? ingameHud.skillDisplayOriginal.Y - bubble.Height / 2 : ingameHud.skillDisplay.Y;

			tapLogic.Enabled = true;
		}

		private void ShowMessageWithBunny(string textID, string tag)
		{
			Tutorial.DarkenCharacter();
			
			var bunnyTiles = new List<Tile>();
			CurrentCritters.ForEach(critter => bunnyTiles.Add(critter.CurrentTile));
			
			IEnumerable<Tile> tiles = null;

			if (!string.IsNullOrEmpty(tag))
			{
				// With a tag, the tagged tiles in the safe area are highlighted together with the
				// critter tiles; with no tag, only the critter tiles are highlighted.
				tiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea
					.Where(tile => tile.Tag == tag)?.Union(bunnyTiles);
			}
			else
			{
				tiles = bunnyTiles;
			}
			
			Tutorial.HighlightTiles(tiles
				.Where(targetTile => targetTile.GetComponent<TutorialAffectedTileComponent>()?.IsHighlightable ?? true));
			var bubble = Tutorial.ShowTutorialSpeechBubble(textID, arrowPosition:BubbleArrowPosition.none);
			var ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
			bubble.Y = IngameHUD.UseOriginalSkillDisplay ? ingameHud.skillDisplayOriginal.Y - bubble.Height / 2 : ingameHud.skillDisplay.Y;
			// Closing the bubble advances the step; EndStep of each message step removes this
			// handler.
			Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
		}

		private void ClusterCollected(Cluster cluster)
		{
			// Drops the tap restriction and highlight before advancing, so the next step starts
			// with free input.
			tapLogic.LimitTapToTiles = null;

			Tutorial.RestoreCharacter();
			Tutorial.RestoreHighlight();
			
			GoToNextStep();
		}

		/// <summary>
		/// Set by BunnyGotHit and read by the second-critter steps and BunnyJumped to tell the hit
		/// critter apart from the others.
		/// </summary>
		private Critter currentlyHitCritter;

		/// <summary>
		/// A hit on a jumping critter moves to the matching WaitForNotHitting step. A hit on a
		/// critter that is not jumping skips the reminder: with two or more critters active the
		/// tutorial asks for another hit, and with one it goes straight to free play.
		/// </summary>
		private void BunnyGotHit(Critter critter)
		{
			currentlyHitCritter = critter;

			if (critter.State == Critter.CritterState.Jumping)
			{
				GoToNextStep();
			}
			else
			{
				if (CurrentCritters.Count > 1)
				{
					GoToStep(Step.WaitForHittingSecondBunny);
				}
				else
				{
					GoToStep(Step.FreePlay);
				}
			}
		}

		/// <summary>
		/// A critter that jumps into the Death state gets BunnyGotHit attached again. When the hit
		/// critter jumps again the sequence advances to the reminder message, and jumps by other
		/// critters are ignored.
		/// </summary>
		private void BunnyJumped(Critter critter)
		{
			if (critter.State == Critter.CritterState.Death)
			{
				critter.OnCritterGotHit += BunnyGotHit;
			}
			else if (critter == currentlyHitCritter)
			{
				GoToNextStep();
			}
		}
	}
}
