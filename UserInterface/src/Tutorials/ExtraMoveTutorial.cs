/*
 * Runs a scripted in-level lesson about extra moves as a sequence of steps. StartStep sets up each
 * step and EndStep takes down what that step hooked up: event handlers, the hand, highlights and
 * the hole sprite. The player first waits for the stage transition, then must collect a cluster on
 * the highlighted tiles, then sees two speech-bubble hints separated by short pauses, one pointing
 * at the moves counter and one at a tile. After that, boosters, pause and tapping come back until
 * the level finishes. The tap logic and the hole sprite are fields shared across steps, and
 * closing the level intro or the level cancels the tutorial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Scripts.TapLogic;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Object = System.Object;
using static Game.DataTables.TutorialDataExtensions;
using Vector2 = Ixtarex.Engine.Vector2;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;
using Ixtarex.Util;
using static Game.Tracking.GameTrackingComponent;
using GameTrackingComponent = Game.Tracking.GameTrackingComponent;

namespace UserInterface.Tutorials {
	public class ExtraMoveTutorial : TutorialBase<ExtraMoveTutorial.Step> {
		public override string ID => UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ExtraMovesTuto);

		/// <summary>
		/// Pause length used by both Wait and WaitAgain before the next hint appears.
		/// </summary>
		private readonly Time wait = Time.FromSeconds(0.4f);

		public ExtraMoveTutorial() {
			// Boosters stay off during the guided steps; FreePlay turns them back on.
			CanGenerateBoosters = false;
		}

		protected override void OnStart() {
			var eventManager = Root.GetGlobalComponent<EventManager>();
			// Either event cancels the tutorial early; OnStop removes both handlers so neither
			// outlives the tutorial.
			eventManager.OnLevelIntroClosed += CancelTutorial;
			eventManager.OnLevelClosed += CancelTutorial;
		}

		protected override void OnStop() {
			var eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnLevelIntroClosed -= CancelTutorial;
			eventManager.OnLevelClosed -= CancelTutorial;
		}

		protected override void StartStep(Step step) {
			switch (step) {
				case Step.WaitForFirstStageTransition:
					PauseEnabled = false;
					var eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnStageTransitionFinished += GoToNextStep;
					
					// tapLogic is only fetched here, so every later step that touches it relies on
					// this step having run first. Taps stay off until ShowTapOnBalls enables them.
					tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
					tapLogic.Enabled = false;
					break;
				case Step.ShowTapOnBalls:
					ShowTapOnBalls("Tutorial.ExtraMoveTuto_1");
					Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = TutorialAction.AnyAction, tutorialProgress = TutorialProgress.ExtraMovesExplanation});
					break;
				case Step.Wait:
				case Step.WaitAgain:
					tapLogic.Enabled = false;
					// WaitForSomeAction runs as a coroutine on the UI components with the 0.4
					// second wait; taps are off meanwhile so the player cannot act between hints.
					var timer = Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(wait));
					break;
				case Step.ShowMovesIndicator:
					// With tapOnMoves the hand points at the moves title and no hole is made,
					// which is why this step's EndStep removes no hole.
					ShowReminder("Tutorial.ExtraMoveTuto_2", tapOnMoves: true);
					break;
				case Step.ShowReminder:
					ShowReminder("Tutorial.ExtraMoveTuto_3");
					break;
				case Step.FreePlay:
					CanGenerateBoosters = true;
					PauseEnabled = true;
					BoostersEnabled = true;
					// These level-ending and level-finished handlers are hooked only for FreePlay
					// and removed in its EndStep.
					Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelFinished += OnLevelFailed;
					break;
				case Step.LevelEndSequence:
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelFinished += GoToNextStep;
					break;
			}
		}

		protected override void EndStep(Step step) {
			switch (step) {
				case Step.WaitForFirstStageTransition:
					var eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnStageTransitionFinished -= GoToNextStep;
					break;
				case Step.ShowTapOnBalls:
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnClusterCollected -= ClusterCollected;
					// Undoes what ShowTapOnBalls set up: the cluster handler, hand, bubble,
					// darkened character, tile highlight and the hole sprite.
					Tutorial.HideTutorialHand();
					Tutorial.HideTutorialSpeechBubble();
					Tutorial.RestoreCharacter();
					Tutorial.RestoreHighlight();

					hole.TouchTap -= GoToNextStep;
					hole.Parent.RemoveChild(hole);
					hole.Dispose();
					hole = null;
					break;
				case Step.ShowMovesIndicator:
					Tutorial.HideTutorialHand();
					Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
					Tutorial.RestoreCharacter();
					Tutorial.RestoreHighlight();
					break;
				case Step.ShowReminder:
					Tutorial.HideTutorialHand();
					Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
					Tutorial.RestoreCharacter();
					Tutorial.RestoreHighlight();
					// Tapping, turned off by WaitAgain, is enabled again here, and the hole made
					// by ShowReminder is removed.
					tapLogic.Enabled = true;
					hole.Parent.RemoveChild(hole);
					hole.Dispose();
					hole = null;
					Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = TutorialAction.Tap, tutorialProgress = TutorialProgress.ExtraMovesExplanation});
					break;
				case Step.FreePlay:
					Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelFinished -= OnLevelFailed;
					break;
				case Step.LevelEndSequence:
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelFinished -= GoToNextStep;
					break;
			}
		}

		/// <summary>
		/// Guides the first tap. Taps are limited to tiles carrying TutorialAffectedTileComponent,
		/// and a hole sprite of size 75 plus the hand sit on the first such tile. The step advances
		/// through ClusterCollected rather than through the bubble.
		/// </summary>
		private void ShowTapOnBalls(string textID) {
			var tiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
			var pointer = tiles.Where(t => t.GetComponent<TutorialAffectedTileComponent>() != null);
			var tile = pointer?.FirstOrDefault() ?? pointer.First();

			Tutorial.DarkenCharacter();

			tapLogic.LimitTapToTiles = new HashSet<Tile>(pointer);
			var eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnClusterCollected += ClusterCollected;
			hole = UITutorialUtils.CreateHoleSprite(Root.Instance.WorldToLocal(tile.GameObject.WorldPosition), 75);
			hole.MouseEnabled = false;
			Root.Instance.AddChild(hole);
			Tutorial.ShowTutorialHandOnMc(hole, 0, false, false, true, tile);

			var bubble = Tutorial.ShowTutorialSpeechBubble(textID, null, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none, true, "", null);
			var ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
			// Places the bubble a quarter of its height below the skill display. With the original
			// display at Y 900 and a bubble 200 high, Y = 900 - 100 + 50 = 850.
			float offset = bubble.Height / 4.0f;
			bubble.Y = (IngameHUD.UseOriginalSkillDisplay ? ingameHud.skillDisplayOriginal.Y - bubble.Height / 2f : ingameHud.skillDisplay.Y) + offset;

			Tutorial.HighlightTiles(pointer);
			tapLogic.Enabled = true;
		}

		/// <summary>
		/// Shows a hint bubble over the highlighted tiles. Unlike ShowTapOnBalls, taps are not
		/// limited to those tiles, and the step advances when the bubble hides, through
		/// OnTutorialSpeechBubbleHide.
		/// </summary>
		private void ShowReminder(string textID, bool tapOnMoves = false) {
			var tiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
			var pointer = tiles.Where(t => t.GetComponent<TutorialAffectedTileComponent>() != null);
			Tutorial.HighlightTiles(pointer);
			Tutorial.DarkenCharacter();

			var ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
			if (tapOnMoves) {
				Tutorial.ShowTutorialHandOnMc(ingameHud.textMovesTitle);
			}
			else {
				var tile = pointer?.FirstOrDefault() ?? pointer.First();
				hole = UITutorialUtils.CreateHoleSprite(Root.Instance.WorldToLocal(tile.GameObject.WorldPosition), 75);
				hole.MouseEnabled = false;
				Root.Instance.AddChild(hole);
				Tutorial.ShowTutorialHandOnMc(hole, followableTile: tile);
			}
			var bubble = Tutorial.ShowTutorialSpeechBubble(textID, null, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden, "idle", false, BubbleArrowPosition.none, false, "", null);
			// Uses three quarters of the height instead. With the same numbers, Y = 900 - 100 +
			// 150 = 950, so this bubble sits lower than the first one.
			float offset = 3 * bubble.Height / 4.0f;
			bubble.Y = (IngameHUD.UseOriginalSkillDisplay ? ingameHud.skillDisplayOriginal.Y - bubble.Height / 2f : ingameHud.skillDisplay.Y) + offset;

			tapLogic.Enabled = true;
			Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
		}

		private void ClusterCollected(Cluster cluster) {
			// Clearing the tap limit before advancing lets the later steps tap any tile.
			tapLogic.LimitTapToTiles = null;

			Tutorial.RestoreCharacter();
			Tutorial.RestoreHighlight();

			GoToNextStep();
		}
		
		/// <summary>
		/// tapLogic is set in WaitForFirstStageTransition. hole is created by ShowTapOnBalls or
		/// ShowReminder and set back to null by the matching EndStep case.
		/// </summary>
		private FreeBlastTapLogic tapLogic;
		private Sprite hole;

		public enum Step {
			WaitForFirstStageTransition, // Wait for first level stage to start
			ShowTapOnBalls, // Show tap on balls tap indicator
			Wait, // Short pause before the next hint
			ShowMovesIndicator, // Show moves indicator(hand + text)
			WaitAgain, // Short pause before the next hint
			ShowReminder, // Show reminder about tapping on balls
			FreePlay, // Enable free tap for player
			/// <summary>
			/// Finished has no case in either StartStep or EndStep.
			/// </summary>
			LevelEndSequence,
			Finished
		}
	}
}
