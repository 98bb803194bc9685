/*
 * Walks the player through a character skill across one level, from the main menu to the victory
 * screen. The constructor disables closing, boosters and skipping the level end, and subscribes to
 * level-finished and level-intro-loaded events that jump straight to Victory or WaitForLevelStart
 * from whatever step is current. Most StartStep cases wait for one game event or tap by hooking
 * GoToNextStep, and the matching EndStep case unhooks it and usually sends the skip tracking
 * event. The middle steps force a chosen character, restrict taps to the largest tile cluster
 * under a hole sprite, charge the skill and point at the skill button. The A/B version decides
 * whether the two menu steps pass through at once and whether Victory shows a reward bubble.
 */
using Manhattan;
using UserInterface.Screens;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Layout;
using System.Collections.Generic;
using System.Linq;
using static UserInterface.Screens.Narrative;
using Game.Scripts.Events;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Scripts;
using System;
using Game.Characters;
using Game.CharacterSkills;
using UserInterface.MovieClips;
using Game.LevelEnd;
using Game.Scripts.TapLogic;
using Game.Tutorials;
using UserInterface.Components;
using UserInterface.Utils;
using Ixtarex.Util;

namespace UserInterface.Tutorials
{
	public sealed class CharacterSkillTutorial : TutorialBase<CharacterSkillTutorial.Step>
	{
		public enum Step
		{
			EnterMainMenu,
			WaitForLevelLoad,
			WaitForLevelStart,
			WaitForStageTransition,
			ShowMessage,
			WaitForSkillCharge,
			ShowArrowAndWaitForSkillUse,
			FreePlay,
			LevelEndSequence,
			Victory,
			Finished
		}

		/// <summary>
		/// Sets StartWithLevel in the constructor and decides in both Victory cases whether the
		/// reward bubble and its OnLevelClosed wait are used.
		/// </summary>
		private readonly TutorialABTestVersion abTestVersion;

		/// <summary>
		/// If focus is lost during Victory, the tutorial moves on instead of waiting for the level
		/// to close.
		/// </summary>
		public override void OnAppFocusLost()
		{
			if(CurrentStep == Step.Victory) {
				GoToNextStep();
			}
		}

		/// <summary>
		/// Filled by the steps that first need them and read by later steps; characterManager, for
		/// example, is set in WaitForStageTransition, read in Victory and cleared when Victory
		/// ends.
		/// </summary>
		Clusterizer clusterizer;
		CharacterManager characterManager;
		FreeBlastTapLogic tapLogic;
		MainMenu mainMenu;
		IngameHUD ingameHUD;

		public override string ID => "CharacterSkillTutorial";
		
		/// <summary>
		/// Overlay sprite centred on the target tile, created in ShowMessage and detached, disposed
		/// and nulled in that step's EndStep.
		/// </summary>
		Sprite hole;

		public CharacterSkillTutorial(TutorialABTestVersion abTestVersion)
		{
			this.abTestVersion = abTestVersion;
			StartWithLevel = abTestVersion == TutorialABTestVersion.startWithLevel;
			CloseEnabled = false;
			BoostersEnabled = false;
			IsLevelEndSequenceSkippable = false;
			
			// These two subscriptions sit outside the step cycle, and each handler removes itself
			// the first time it runs.
			var eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnLevelFinished += OnMoveToVictory;
			eventManager.OnLevelIntroLoaded += OnLevelIntroLoaded;
		}

		protected override void StartStep(Step step)
		{
			// Switches on CurrentStep rather than the step argument, so each case assumes
			// CurrentStep already equals the step being started.
			switch (CurrentStep)
			{
				case Step.EnterMainMenu:
					// In the startWithLevel version both menu steps pass straight through without
					// touching the main menu.
					if (StartWithLevel)
					{
						GoToNextStep();
						break;
					}
					mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
					// If a MainMenu is already on the stack there is no enter event left to wait
					// for.
					if (mainMenu != null)
					{
						GoToNextStep();
						break;
					}
					var eventManager= Root.GetGlobalComponent<EventManager>();
					eventManager.OnEnterMainMenu += GoToNextStep;
					break;
				case Step.WaitForLevelLoad:
					if (StartWithLevel)
					{
						GoToNextStep();
						break;
					}
					mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
					// After a delay of 500 in Tween.DelayedCall's units, the hand points at the
					// start button, mirrored by ScaleX -1 and rotated by 70; the tap only hides
					// the hand, and the step is left through OnLevelIntroLoaded.
					Tween.DelayedCall(500f, x =>
					{
						var arrowMc=Tutorial.ShowTutorialHandOnMc(mainMenu.btnStart);
						arrowMc.ScaleX = -1f;
						arrowMc.RotationZ = 70;
						mainMenu.btnStart.TouchTap += BtnStart_TouchTap;
						Tracking.TutorialInteraction(new TutorialInteractionArgs()
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupShow,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntro,
						});
					});
					break;
				case Step.WaitForLevelStart:
					// Reuses the eventManager local declared in the EnterMainMenu case; switch
					// sections share one scope, so it must be assigned here before use.
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelStarted += GoToNextStep;
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupShow,
						tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntroStartLevel,
					});
					break;
				case Step.WaitForStageTransition:
					// Pausing is turned off from this step on, and nothing in this class turns it
					// back on.
					PauseEnabled = false;
					characterManager = Root.GetGlobalComponent<CharacterManager>();
					{
						var characterDataTable = Root.GetGlobalComponent<Game.DataTables.CharacterDataTable>();
						// Forces one fixed entry from the character data table to be the selected
						// character; the indexer needs that key to exist.
						var desiredChar= characterDataTable.Characters["C_Mickey"];
						characterManager.SelectedCharacter = desiredChar;
					}

					var eventMan = Root.GetGlobalComponent<EventManager>();
					eventMan.OnStageTransitionFinished += GoToNextStep;
					break;
				case Step.ShowMessage:
					tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
					clusterizer = Root.GetGlobalComponent<Clusterizer>();
					// Picks the cluster with the most tiles; its first tile anchors both the hole
					// and the hand.
					var cluster = clusterizer.AllClusters.Values.MaxBy(c => c.TilesInCluster.Count());
					var tile = cluster.FirstTile;
					Tutorial.HighlightTiles(cluster.TilesInCluster);
					Tutorial.DarkenCharacter();
					// Only this cluster's tiles accept taps until ClusterCollected sets the limit
					// back to null.
					tapLogic.LimitTapToTiles = new HashSet<Tile>(cluster.TilesInCluster);
					var eventM = Root.GetGlobalComponent<EventManager>();
					eventM.OnClusterCollected += ClusterCollected;

					// The hole is centred on the first tile's world position converted to Root's
					// local space, with a radius of 75.
					Ixtarex.Engine.Vector2 pos = Root.Instance.WorldToLocal(tile.GameObject.WorldPosition);
					float radius = 75f;
					hole = UITutorialUtils.CreateHoleSprite(pos, radius);
					// With mouse input off, the hole does not catch touches meant for the tiles
					// below it.
					hole.MouseEnabled = false;
					Root.Instance.AddChild(hole);

					Tutorial.ShowTutorialHandOnMc(hole, 0f, followableTile: tile);

					Tutorial.ShowTutorialSpeechBubble("Tutorial.SkillTuto_1",characterPosition:Tutorial.CharacterPosition.Hidden);
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupShow,
						tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntro1,
					});
					break;
				case Step.WaitForSkillCharge:
					// The skill is charged directly, and the step ends when the HUD reports the
					// skill button as enabled.
					SkillCharge.ChargeSkill();
					ingameHUD = Root.Instance.MenuStack.GetMenuByType<IngameHUD>();
					// Every step that touches the skill button checks UseOriginalSkillDisplay the
					// same way, so subscribe and unsubscribe hit the same display.
					if (IngameHUD.UseOriginalSkillDisplay)
						ingameHUD.skillDisplayOriginal.OnBtnSkillEnabled += GoToNextStep;
					else
						ingameHUD.skillDisplay.OnBtnSkillEnabled += GoToNextStep;
					break;
				case Step.ShowArrowAndWaitForSkillUse:
					UIButton btnSkill = null;
					if (IngameHUD.UseOriginalSkillDisplay)
						btnSkill = ingameHUD.skillDisplayOriginal.btnSkill;
					else
						btnSkill = ingameHUD.skillDisplay.btnSkill;
					btnSkill.TouchTap += GoToNextStep;
					Tutorial.ShowCover();
					Tutorial.ShowTutorialHandOnMc(btnSkill, 0f, true, false);
					Tutorial.HighlightTiles(Enumerable.Empty<Tile>());

					if (IngameHUD.UseOriginalSkillDisplay)
						ingameHUD.skillDisplayOriginal.btnSkill = btnSkill as IngameHUDSkillButtonOriginal;
					else
						ingameHUD.skillDisplay.btnSkill = btnSkill as IngameHUDSkillButton;
					// If the HUD leaves the stage during this step, the handler removes the skill
					// button and hides the hand; EndStep also detaches it.
					ingameHUD.RemovedFromStage += ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupShow,
						tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntro2,
					});
					break;
				case Step.FreePlay:
					// Free play lasts until the game logic reports the level ending.
					var gameLogic = Root.GetGlobalComponent<GameLogic>();
					gameLogic.OnLevelEnding += GoToNextStep;
					break;
				case Step.LevelEndSequence:
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupShow,
						tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntroEnding,
					});
					break;
				case Step.Victory:
					// The original version has no reward bubble and leaves Victory at once.
					if (abTestVersion == TutorialABTestVersion.original)
					{
						GoToNextStep();
						break;
					}

					// Reads characterManager, which WaitForStageTransition sets, so Victory relies
					// on that step having run earlier.
					Tutorial.ShowTutorialSpeechBubbleForStarReward("Tutorial.RewardTuto_1", characterManager.SelectedCharacter);
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelClosed += GoToNextStep;
					
					break;
			}
		}

		void ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage(object sender, System.EventArgs e)
		{
			var ingameHUD = sender as IngameHUD;
			// Detaches itself first, so the handler runs at most once per subscription.
			ingameHUD.RemovedFromStage -= ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;
			var btnSkill = ingameHUD?.skillDisplay?.btnSkill;
			// Removes the button from its parent only when the HUD, display, button and parent are
			// all present.
			btnSkill?.Parent?.RemoveChild(btnSkill);
			Tutorial.HideTutorialHand();
		}

		protected override void EndStep(Step step)
		{
			// Also switches on CurrentStep, so it must run before CurrentStep changes to the next
			// step.
			switch (CurrentStep)
			{
				case Step.EnterMainMenu:
					// Mirrors StartStep, where only the path without StartWithLevel subscribed to
					// OnEnterMainMenu.
					if (!StartWithLevel)
					{
						var events = Root.GetGlobalComponent<EventManager>();
						events.OnEnterMainMenu -= GoToNextStep;
					}
					break;
				case Step.WaitForLevelLoad:
					Tutorial.HideTutorialHand();
					if (!StartWithLevel)
					{
						Tracking.TutorialInteraction(new TutorialInteractionArgs()
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupSkip,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntro,
						});
					}
					break;
				case Step.WaitForLevelStart:
					var eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelStarted -= GoToNextStep;
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupSkip,
						tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntroStartLevel,
					});
					break;
				case Step.WaitForStageTransition:
					var eventMan = Root.GetGlobalComponent<EventManager>();
					eventMan.OnStageTransitionFinished -= GoToNextStep;
					break;
				case Step.ShowMessage:
					eventMan = Root.GetGlobalComponent<EventManager>();
					eventMan.OnClusterCollected -= ClusterCollected;
					Tutorial.HideTutorialHand();
					Tutorial.HideTutorialSpeechBubble();
					Tutorial.RestoreCharacter();
					// Detaches, disposes and nulls the hole so that a later ShowMessage builds a
					// fresh one.
					hole.TouchTap -= GoToNextStep;
					hole.Parent.RemoveChild(hole);
					hole.Dispose();
					hole = null;
					break;
				case Step.WaitForSkillCharge:
					if (IngameHUD.UseOriginalSkillDisplay)
						ingameHUD.skillDisplayOriginal.OnBtnSkillEnabled -= GoToNextStep;
					else
						ingameHUD.skillDisplay.OnBtnSkillEnabled -= GoToNextStep;
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupSkip,
						tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntro1,
					});
					break;
				case Step.ShowArrowAndWaitForSkillUse:
					UIButton btnSkill = null;
					if (IngameHUD.UseOriginalSkillDisplay)
						btnSkill = ingameHUD.skillDisplayOriginal.btnSkill;
					else
						btnSkill = ingameHUD.skillDisplay.btnSkill;
					btnSkill.TouchTap -= GoToNextStep;
					ingameHUD.RemovedFromStage -= ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;
					Tutorial.HideTutorialHand();
					Tutorial.RestoreHighlight();
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupSkip,
						tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntro2,
					});
					break;
				case Step.FreePlay:
					var gameLogic = Root.GetGlobalComponent<GameLogic>();
					gameLogic.OnLevelEnding -= GoToNextStep;
					break;
				case Step.LevelEndSequence:
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupSkip,
						tutorialProgress = GameTrackingComponent.TutorialProgress.SkillIntroEnding,
					});
					break;
				case Step.Victory:
					// The original version never subscribed to OnLevelClosed, so only the
					// character manager reference is dropped.
					if (abTestVersion == TutorialABTestVersion.original)
					{
						characterManager = null;
						break;
					}
					eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelClosed -= GoToNextStep;

					characterManager = null;
					break;
			}
		}

		/// <summary>
		/// Runs when a cluster is collected in ShowMessage: clears the tap limit and the cluster
		/// highlight, then advances to WaitForSkillCharge.
		/// </summary>
		private void ClusterCollected(Cluster cluster)
		{
			tapLogic.LimitTapToTiles = null;
			Tutorial.RestoreHighlight();
			GoToNextStep();
		}

		/// <summary>
		/// Only hides the hand; WaitForLevelLoad is left when OnLevelIntroLoaded jumps to
		/// WaitForLevelStart.
		/// </summary>
		private void BtnStart_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Tutorial.HideTutorialHand();
		}

		/// <summary>
		/// Fires on the first level finish after construction and jumps to Victory from whichever
		/// step is current, then unhooks itself so later finishes are ignored.
		/// </summary>
		private void OnMoveToVictory(object sender, LevelFinishedEventArgs e)
		{
			var eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnLevelFinished -= OnMoveToVictory;
			GoToStep(Step.Victory);
		}

		/// <summary>
		/// Jumps to WaitForLevelStart when the level intro loads, skipping any earlier step, and
		/// unhooks so later intros don't restart the level steps.
		/// </summary>
		private void OnLevelIntroLoaded(string obj)
		{
			GoToStep(Step.WaitForLevelStart);
			var eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnLevelIntroLoaded -= OnLevelIntroLoaded;
		}
	}
}
