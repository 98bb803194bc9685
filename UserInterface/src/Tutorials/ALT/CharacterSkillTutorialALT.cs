/*
 * Runs a scripted character-skill tutorial as a step machine built on TutorialBase. StartStep
 * prepares each Step: it shows the hand, speech bubbles and highlights, sends a tracking event,
 * and subscribes to the game event that completes the step. EndStep undoes that step's
 * subscriptions and visuals. Most steps advance through GoToNextStep. Two events wired in the
 * constructor jump ahead instead: a loaded level intro goes to WaitForLevelStart, and a finished
 * level goes to Victory. The three tap-on-balls steps share ShowTapOnBalls, clusterSize and hole,
 * and the timed waits rely on tapLogic having been cached by an earlier tap step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Game.CharacterSkills;
using Game.DataTables;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Tracking.DataClasses;
using UserInterface.Components;
using UserInterface.Screens;
using UserInterface.Utils;
using Game.Characters;
using UserInterface.MovieClips;


namespace UserInterface.Tutorials.ALT
{
	public sealed class CharacterSkillTutorialALT : TutorialBase<CharacterSkillTutorialALT.Step>
	{
		/// <summary>
		/// The Step values are listed in the sequence the flow walks. A WaitBeforeNextStep entry
		/// follows the first two tap steps and the skill-use step, so each of those is followed by
		/// a timed pause.
		/// </summary>
		public enum Step
		{
			EnterMainMenu,
			WaitForLevelLoad,
			WaitForLevelStart,
			WaitForStageTransition,
			ShowTapOnBallsFirst,

			WaitBeforeNextStep,
			ShowTapOnBallsSecond,
			
			WaitBeforeNextStep2,
			ShowTapOnBallsThird,
			WaitForSkillCharge,
			ShowArrowAndWaitForSkillUse,
			WaitBeforeNextStep3,
			ShowSkillBar,
			FreePlay,
			LevelEndSequence,
			Victory,
			Finished
		}

		private Clusterizer clusterizer;
		private CharacterManager characterManager;

		/// <summary>
		/// Cached by ShowTapOnBalls. The wait steps and ShowSkillBar's EndStep use it without
		/// fetching it again, so a tap step must have run before them.
		/// </summary>
		private FreeBlastTapLogic tapLogic;
		private MainMenu mainMenu;
		private IngameHUD ingameHUD;
		/// <summary>
		/// Created by each ShowTapOnBalls call and disposed in ShowTapOnBallsEnded, so it is null
		/// between tap steps.
		/// </summary>
		private Sprite hole;

		/// <summary>
		/// Exact tile count the next tap step searches for. It is set to 3 when
		/// WaitForStageTransition starts, and each ShowTapOnBalls call changes it to 4. The first
		/// tap step therefore targets a three-tile cluster and the next two target four-tile
		/// clusters.
		/// </summary>
		private int clusterSize;

		public CharacterSkillTutorialALT()
		{
			CloseEnabled = false;
			BoostersEnabled = false;
			IsLevelEndSequenceSkippable = false;

			// Both handlers unsubscribe themselves after their first call. Each one reacts once
			// and jumps to a fixed step, whatever step is current.
			Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnMoveToVictory;
			Root.GetGlobalComponent<EventManager>().OnLevelIntroLoaded += OnLevelIntroLoaded;
		}

		public override void OnAppFocusLost()
		{
			// Victory normally advances immediately in StartStep; this also moves on if focus is
			// lost while Victory is still current.
			if (CurrentStep == Step.Victory)
			{
				GoToNextStep();
			}
		}

		public override string ID
		{
			get
			{
				return "CharacterSkillTutorial";
			}
		}

		protected override void StartStep(Step step)
		{
			// Switches on CurrentStep rather than the step argument.
			switch (CurrentStep)
			{
				case Step.EnterMainMenu:
					{
						mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();

						// If the main menu is already on the stack, the step completes at once.
						// Otherwise it waits for OnEnterMainMenu, which EndStep unsubscribes.
						if (mainMenu != null)
							GoToNextStep();
						else
							Root.GetGlobalComponent<EventManager>().OnEnterMainMenu += GoToNextStep;
						break;
					}

				case Step.WaitForLevelLoad:
					{
						mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();

						// This step never calls GoToNextStep itself; it is left when
						// OnLevelIntroLoaded jumps to WaitForLevelStart. The hand is flipped with
						// ScaleX -1 and rotated 70 before being shown on the start button.
						Tween.DelayedCall(500f, delegate(object x)
						{
							MovieClip handMc = Tutorial.ShowTutorialHandOnMc(mainMenu.btnStart);
							handMc.ScaleX = -1;
							handMc.RotationZ = 70;
							mainMenu.btnStart.TouchTap += BtnStart_TouchTap;
							Tracking.TutorialInteraction(new TutorialInteractionArgs
							{
								tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
								tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_PressCastleDefenseButton
							});
						});

						break;
					}

				case Step.WaitForLevelStart:
					{
						Root.GetGlobalComponent<EventManager>().OnLevelStarted += GoToNextStep;

						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_LoadCastleDefenseLevel
						});
						break;
					}

				case Step.WaitForStageTransition:
					{
						// Pausing is disabled from here on, and the tutorial character is forced
						// as the selected character by its key in CharacterDataTable before play
						// begins.
						PauseEnabled = false;

						characterManager = Root.GetGlobalComponent<CharacterManager>();
						var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
						var tutorialCharachter = characterDataTable.Characters["C_Mickey"];
						characterManager.SelectedCharacter = tutorialCharachter;

						Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep;
						// Primes the first tap step to look for a three-tile cluster.
						clusterSize = 3;
						break;
					}

				case Step.ShowTapOnBallsFirst:
					{
						ShowTapOnBalls("Tutorial.SkillTuto_1_ALT");
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_TapOnBalls1
						});
						break;
					}

				case Step.ShowTapOnBallsSecond:
					{
						ShowTapOnBalls("Tutorial.SkillTuto_2_ALT");
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_TapOnBalls2
						});
						break;
					}

				case Step.ShowTapOnBallsThird:
					{
						ShowTapOnBalls("Tutorial.SkillTuto_3_ALT");
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_TapOnBalls3
						});
						break;
					}

				case Step.WaitForSkillCharge:
					{
						// The skill is charged directly, so this step only lasts until the HUD
						// reports the skill button enabled. Every HUD access uses
						// UseOriginalSkillDisplay to pick the matching display variant. The
						// TouchTap handler removes itself on the first tap.
						SkillCharge.ChargeSkill();

						ingameHUD = Root.Instance.MenuStack.GetMenuByType<IngameHUD>();

						if (Screens.IngameHUD.UseOriginalSkillDisplay)
						{

							ingameHUD.skillDisplayOriginal.OnBtnSkillEnabled += GoToNextStep;
							ingameHUD.skillDisplayOriginal.btnSkill.TouchTap += BtnSkill_TouchTap;
						}
						else
						{
							ingameHUD.skillDisplay.OnBtnSkillEnabled += GoToNextStep;
							ingameHUD.skillDisplay.btnSkill.TouchTap += BtnSkill_TouchTap;
						}

						break;
					}

				case Step.ShowArrowAndWaitForSkillUse:
					{
						UIButton tutorialSkillDisplayUI = null;

						if (IngameHUD.UseOriginalSkillDisplay)
							tutorialSkillDisplayUI = ingameHUD.skillDisplayOriginal.btnSkill;
						else
							tutorialSkillDisplayUI = ingameHUD.skillDisplay.btnSkill;

						// Completes on OnSkillOverTotally, once the skill use has fully ended.
						// Passing an empty tile set to HighlightTiles leaves no tile highlighted
						// while the hand points at the skill button.
						Root.GetGlobalComponent<EventManager>().OnSkillOverTotally += GoToNextStep;
						Tutorial.ShowCover(128);
						Tutorial.ShowTutorialHandOnMc(tutorialSkillDisplayUI);
						Tutorial.ShowTutorialSpeechBubble("Tutorial.SkillTuto_4_ALT", alignPosition: VerticalAnchor.BOTTOM, characterPose: "idle");
						Tutorial.HighlightTiles(Enumerable.Empty<Tile>());

						// return the values
						if (IngameHUD.UseOriginalSkillDisplay)
							ingameHUD.skillDisplayOriginal.btnSkill = tutorialSkillDisplayUI as IngameHUDSkillButtonOriginal;
						else
							ingameHUD.skillDisplay.btnSkill = tutorialSkillDisplayUI as IngameHUDSkillButton;

						// If the HUD leaves the stage during this step, the handler detaches the
						// skill button and hides the hand. EndStep also unsubscribes, for the case
						// where the handler never fired.
						ingameHUD.RemovedFromStage += ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_PressSkillButton
						});
						break;
					}

				case Step.ShowSkillBar:
					{
						Tutorial.HighlightTiles(Enumerable.Empty<Tile>());
						// The hand sits at the X/Y of whichever skill display is in use. The step
						// completes when the speech bubble raises OnTutorialSpeechBubbleHide.
						Tutorial.ShowTutorialHandOnPosition(new Vector2(IngameHUD.UseOriginalSkillDisplay ? ingameHUD.skillDisplayOriginal.X : ingameHUD.skillDisplay.X,
						IngameHUD.UseOriginalSkillDisplay ? ingameHUD.skillDisplayOriginal.Y : ingameHUD.skillDisplay.Y), 0f, true, false, false);
						
						Tutorial.ShowTutorialSpeechBubble("Tutorial.SkillTuto_5_ALT", alignPosition: VerticalAnchor.BOTTOM, characterPose: "idle");
						Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_SkillReady
						});
						break;
					}

				case Step.WaitBeforeNextStep:
				case Step.WaitBeforeNextStep2:
				case Step.WaitBeforeNextStep3:
					{
						// Blocks taps during the pause. The coroutine then calls GoToNextStep
						// once, after 1.5 seconds of world time. Taps are enabled again by the
						// next ShowTapOnBalls call, or by ShowSkillBar's EndStep after the third
						// wait.
						tapLogic.Enabled = false;
						Root.Instance.UIComponents.AddComponent<Coroutine>(WaitBeforeNextStepAfterSkillDone());
						break;
					}

				// Normal behavior
				case Step.FreePlay:
					{
						// Normal play until the game logic starts ending the level.
						Root.GetGlobalComponent<GameLogic>().OnLevelEnding += GoToNextStep;
						break;
					}
					
				case Step.LevelEndSequence:
					{
						// Only sends tracking. This step is left when OnLevelFinished triggers
						// OnMoveToVictory.
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_Complete
						});
					break;
					}
					
				case Step.Victory:
					{
						// Victory passes straight on to Finished.
						GoToNextStep();
						break;
					}
			}
		}

		protected override void EndStep(Step step)
		{
			// Mirrors StartStep: each case releases what its start subscribed or displayed.
			switch (CurrentStep)
			{
				case Step.EnterMainMenu:
					{
						Root.GetGlobalComponent<EventManager>().OnEnterMainMenu -= GoToNextStep;
						break;
					}

				case Step.WaitForLevelLoad:
					{
						Tutorial.HideTutorialHand();

						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_PressCastleDefenseButton
						});
						break;
					}

				case Step.WaitForLevelStart:
					{
						Root.GetGlobalComponent<EventManager>().OnLevelStarted -= GoToNextStep;
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_LoadCastleDefenseLevel
						});
						break;
					}

				case Step.WaitForStageTransition:
					{
						Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep;
						break;
					}

				case Step.ShowTapOnBallsFirst:
					{
						ShowTapOnBallsEnded();
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_TapOnBalls1
						});
						break;
					}

				case Step.ShowTapOnBallsSecond:
					{
						ShowTapOnBallsEnded();
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_TapOnBalls2
						});
						break;
					}

				case Step.ShowTapOnBallsThird:
					{
						// No completion event is sent here; the TapOnBalls3 completion is sent
						// when WaitForSkillCharge ends.
						ShowTapOnBallsEnded();
						break;
					}

				case Step.WaitForSkillCharge:
					{
						// Unsubscribes from the same display variant that StartStep subscribed to,
						// chosen by the same flag.
						if (IngameHUD.UseOriginalSkillDisplay)					
							ingameHUD.skillDisplayOriginal.OnBtnSkillEnabled -= GoToNextStep;
						else
							ingameHUD.skillDisplay.OnBtnSkillEnabled -= GoToNextStep;
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_TapOnBalls3
						});
						break;
					}

				case Step.ShowArrowAndWaitForSkillUse:
					{
						Root.GetGlobalComponent<EventManager>().OnSkillOverTotally -= GoToNextStep;
						ingameHUD.RemovedFromStage -= ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;

						Tutorial.HideTutorialHand();
						Tutorial.HideTutorialSpeechBubble();
						Tutorial.RestoreHighlight();
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_PressSkillButton
						});
						break;
					}

				case Step.ShowSkillBar:
					{
						Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
						Tutorial.HideTutorialHand();
						Tutorial.RestoreHighlight();
						Tutorial.RestoreCharacter();
						// Re-enables taps that WaitBeforeNextStep3 disabled, handing the board
						// back for free play.
						tapLogic.Enabled = true;
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_SkillReady
						});
						break;
					}

				case Step.FreePlay:
					{
						Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= GoToNextStep;
						break;
					}
					
				case Step.LevelEndSequence:
					{
						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
							tutorialProgress = GameTrackingComponent.TutorialProgress.SkillTuto1_Complete
						});
			break;
					}
					
				case Step.Victory:
					{
						// Drops the cached manager when the tutorial leaves Victory.
						characterManager = null;
						break;
					}
			}
		}

		/// <summary>
		/// Polls World.TotalTime once per frame until a fixed end time. For example, with TotalTime
		/// at 20.0 s, endTime is 21.5 s; the loop yields null each frame until TotalTime reaches
		/// 21.5 s, then advances the step exactly once.
		/// </summary>
		IEnumerator WaitBeforeNextStepAfterSkillDone()
		{
			World world = GameApplication.Instance.World;
			Time endTime = world.TotalTime + Time.FromSeconds(1.5f);

			while (world.TotalTime < endTime)
			{
				yield return null;
			}
			GoToNextStep();
		}

		void ShowTapOnBalls(string textID)
		{
			tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
			tapLogic.Enabled = true;

			clusterizer = Root.GetGlobalComponent<Clusterizer>();
			// Takes the first cluster in AllClusters with exactly clusterSize tiles. First throws
			// InvalidOperationException if the board has none, so the level must offer such a
			// cluster at each tap step. Tiles without TutorialAffectedTileComponent are
			// highlighted; tiles that have it are highlighted only when IsHighlightable is true.
			Cluster cluster = clusterizer.AllClusters.Values.Where(c => c.Count == clusterSize).First();
			Tile targetTile = cluster.FirstTile;
			Tutorial.HighlightTiles(cluster.TilesInCluster.Where(tile =>
				tile.GetComponent<TutorialAffectedTileComponent>()?.IsHighlightable ?? true));
			Tutorial.DarkenCharacter();

			// Only this cluster's tiles accept taps until ClusterCollected clears the limit.
			tapLogic.LimitTapToTiles = new HashSet<Tile>(cluster.TilesInCluster);
			Root.GetGlobalComponent<EventManager>().OnClusterCollected += ClusterCollected;

			// The hole is centred on the cluster's first tile, converted from world to root-local
			// coordinates, with size 75. It does not take pointer input itself, and the hand
			// follows the target tile.
			Vector2 holePosition = Root.Instance.WorldToLocal(targetTile.GameObject.WorldPosition);
			float holeSize = 75;

			hole = UITutorialUtils.CreateHoleSprite(holePosition, holeSize);
			hole.MouseEnabled = false;
			Root.Instance.AddChild(hole);
			Tutorial.ShowTutorialHandOnMc(hole, followableTile: targetTile);
			Tutorial.ShowTutorialSpeechBubble(textID, alignPosition: VerticalAnchor.TOP, characterPose: "idle");

			// Every later tap step looks for a four-tile cluster.
			clusterSize = 4;
		}

		private void BtnSkill_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Tutorial.HideTutorialHand();
			if (IngameHUD.UseOriginalSkillDisplay)
				ingameHUD.skillDisplayOriginal.btnSkill.TouchTap -= BtnSkill_TouchTap;
			else
				ingameHUD.skillDisplay.btnSkill.TouchTap -= BtnSkill_TouchTap;
		}

		private void ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage(object sender, EventArgs e)
		{
			// Removes its own subscription first, then takes the skill button of the current
			// display variant off its parent, if both exist.
			IngameHUD tutorialIngameHUD = sender as IngameHUD;
			tutorialIngameHUD.RemovedFromStage -= ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;
			UIButton skillButton = null;
			if (UserInterface.Screens.IngameHUD.UseOriginalSkillDisplay)
				skillButton = tutorialIngameHUD?.skillDisplayOriginal?.btnSkill;
			else
				skillButton = tutorialIngameHUD?.skillDisplay?.btnSkill;
			skillButton?.Parent?.RemoveChild(skillButton);
			Tutorial.HideTutorialHand();
		}

		private void ClusterCollected(Cluster cluster)
		{
			// Taps were limited to the highlighted cluster, so this fires for that cluster. It
			// lifts the limit and highlight, then advances; the step's EndStep then calls
			// ShowTapOnBallsEnded.
			tapLogic.LimitTapToTiles = null;
			Tutorial.RestoreHighlight();
			GoToNextStep();
		}

		private void OnMoveToVictory(object sender, LevelFinishedEventArgs e)
		{
			// Fires once; from any current step it jumps straight to Victory.
			Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnMoveToVictory;
			GoToStep(Step.Victory);
		}

		private void OnLevelIntroLoaded(string obj)
		{
			// Jumps over whatever step is current, including WaitForLevelLoad, and unsubscribes so
			// that only the first intro load counts.
			GoToStep(Step.WaitForLevelStart);
			Root.GetGlobalComponent<EventManager>().OnLevelIntroLoaded -= OnLevelIntroLoaded;
		}

		private void BtnStart_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// Only hides the hand; the step itself advances through OnLevelIntroLoaded.
			Tutorial.HideTutorialHand();
		}

		private void ShowTapOnBallsEnded()
		{
			// Releases everything ShowTapOnBalls set up. The hole must still exist and have a
			// parent when this runs; it is then removed, disposed and cleared.
			Root.GetGlobalComponent<EventManager>().OnClusterCollected -= ClusterCollected;
			Tutorial.HideTutorialHand();
			Tutorial.HideTutorialSpeechBubble();
			Tutorial.RestoreCharacter();

			hole.TouchTap -= GoToNextStep;
			hole.Parent.RemoveChild(hole);
			hole.Dispose();
			hole = null;
		}
	}
}
