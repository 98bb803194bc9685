/*
 * Runs a scripted tutorial level as a step machine. StartStep sets each step up by subscribing to
 * the game event that should advance it, and EndStep removes those handlers and tears down the
 * overlays. The player taps a highlighted cluster that earns a chain reward, waits a short
 * game-time delay, and then taps the powerup cluster. Depending on a config flag, the player then
 * clears clusters that match the collection goal, plays freely until the level ends, and sees a
 * reward speech bubble. The tap logic is fetched in WaitForStageTransition and the clusterizer in
 * ShowTapOnBalls, and both are reused by later steps, so the step order matters. Each tracked step
 * sends a Shown event when it starts and a TUTORIAL_COMPLETED event when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Characters;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.BoardElements;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Tutorials;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Templates;
using UserInterface.MovieClips;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;


namespace UserInterface.Tutorials
{
	/// <summary>
	/// Ties each Step to its own setup and teardown, and keeps the forced character, tap limits and
	/// hole sprite in place only while the matching step is active.
	/// </summary>
	public sealed class PowerupTutorial : TutorialBase<PowerupTutorial.Step>
	{
		/// <summary>
		/// Each value except Finished has a case in StartStep or EndStep; Finished has no case in
		/// either, so entering it sets nothing up.
		/// </summary>
		public enum Step
		{
			WaitForLevelStart,
			WaitForStageTransition,
			ShowHUD,
			ShowTapOnBalls,
			WaitForPowerUpCreation,
			ShowTapOnPowerUp,
			ShowAfterTapMessage,
			FreePlay,
			WaitForCameraAnimation,
			Victory,
			Finished
		}

		public override string ID { get { return "PowerupTutorial"; } }


		/// <summary>
		/// Chooses the forced character in GetCharacterName and the victory text key in the Victory
		/// step.
		/// </summary>
		private readonly TutorialABTestVersion abTestVersion;
		private CharacterManager characterManager;
		private Clusterizer clusterizer;
		private FreeBlastTapLogic tapLogic;
		/// <summary>
		/// The dimming sprite with a round opening over the tile to tap. Each tap step creates a
		/// new one, and its EndStep removes it, disposes it and sets it back to null.
		/// </summary>
		private Sprite hole;

		/// <summary>
		/// Compared against the world's TotalTime in WaitForRocketHint, so the wait runs on game
		/// time.
		/// </summary>
		private readonly Time waitBeforeRocketHint = Time.FromSeconds(1.5f);

		/// <summary>
		/// These flags hold for the whole tutorial level: the skill, close, pause and boosters are
		/// off, level requirements and character token rewards are hidden, and the level-end
		/// sequence cannot be skipped.
		/// </summary>
		public PowerupTutorial(TutorialABTestVersion abTestVersion)
		{
			this.abTestVersion = abTestVersion;

			StartWithLevel = true;
			ShowLevelRequirements = false;

			SkillEnabled = false;
			CloseEnabled = false;
			PauseEnabled = false;
			BoostersEnabled = false;
			ShowCharacterTokenReward = false;
			IsLevelEndSequenceSkippable = false;
		}

		/// <summary>
		/// Jumps to Finished only when focus is lost during the last two steps; in any earlier step
		/// a focus loss is ignored.
		/// </summary>
		public override void OnAppFocusLost()
		{
			if (CurrentStep == Step.Victory || CurrentStep == Step.WaitForCameraAnimation)
			{
				GoToStep(Step.Finished);
			}
		}

		protected override void StartStep(Step step)
		{
			switch (CurrentStep)
			{
				case Step.WaitForLevelStart:
					// This reference is kept until EndStep of Victory clears the forced character
					// on it.
					characterManager = Root.GetGlobalComponent<CharacterManager>();
					CharacterDataTable table = Root.GetGlobalComponent<CharacterDataTable>();
					// The character key comes from GetCharacterName, which throws for any A/B
					// version other than A or B.
					ForcedCharacter = table.Characters[GetCharacterName()];
					characterManager.ForcedCharacter = ForcedCharacter;

					EventManager eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelStarted += GoToNextStep;
					break;
				case Step.WaitForStageTransition:
					tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
					// Board taps stay off through the stage transition and the HUD reveal, until
					// ShowTapOnBalls turns them back on.
					tapLogic.Enabled = false;

					EventManager eventManager2 = Root.GetGlobalComponent<EventManager>();
					eventManager2.OnStageTransitionFinished += GoToNextStep;
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{ 
						tutorialProgress = GameTrackingComponent.TutorialProgress.T2_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.Shown
					});
					break;
				case Step.ShowHUD:
					EventManager eventManager3 = Root.GetGlobalComponent<EventManager>();
					eventManager3.UI_OnHUDElementsShown += GoToNextStep;

					Root.Instance.MenuStack.GetMenuByType<IngameHUD>().AnimShowHUDElements();
					break;
				case Step.ShowTapOnBalls:
					tapLogic.Enabled = true;

					clusterizer = Root.GetGlobalComponent<Clusterizer>();
					var rewarding = Root.GetGlobalComponent<Rewarding>();
					// Takes the first cluster whose tiles earn a chain reward. First throws
					// InvalidOperationException if no cluster qualifies.
					Cluster ballCluter = clusterizer.AllClusters.Values.Where(c => rewarding.GetChainRewardForTiles(c.TilesInCluster) != null).First();
					Tile ballTile = ballCluter.FirstTile;

					Tutorial.HighlightTiles(ballCluter.TilesInCluster);
					Tutorial.DarkenCharacter();

					// Only tiles of the highlighted cluster accept taps, so collecting that
					// cluster is the only move that fires ClusterCollected.
					tapLogic.LimitTapToTiles = new HashSet<Tile>(ballCluter.TilesInCluster);

					EventManager eventManager4 = Root.GetGlobalComponent<EventManager>();
					eventManager4.OnClusterCollected += ClusterCollected;


					Vector2 tapAreaCenter = Root.Instance.WorldToLocal(ballTile.GameObject.WorldPosition);
					// The radius of the hole, in the root's local units, around the tile's centre.
					float tapAreaRadius = 75;
					hole = UITutorialUtils.CreateHoleSprite(tapAreaCenter, tapAreaRadius);
					// Keeps the hole sprite itself from taking pointer input.
					hole.MouseEnabled = false;
					Root.Instance.AddChild(hole);

					Tutorial.ShowTutorialHandOnMc(hole, followableTile: ballTile);

					InputManager.WCPInteraction interaction = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
					// On UWP with camera or tablet interaction, the _UWP variant of the text key
					// is shown; all other cases use the plain key.
					if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP
						&& (interaction == InputManager.WCPInteraction.Camera || interaction == InputManager.WCPInteraction.Tablet))
					{
						Tutorial.ShowTutorialSpeechBubble("Tutorial.PowerUpTuto_1_UWP", null, VerticalAnchor.Top, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none);
					}
					else
					{
						Tutorial.ShowTutorialSpeechBubble("Tutorial.PowerUpTuto_1", null, VerticalAnchor.Top, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none);
					}

					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{ 
						tutorialProgress = GameTrackingComponent.TutorialProgress.T3_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.Shown
					});
					break;
				case Step.WaitForPowerUpCreation:
					// Taps stay off while the coroutine waits, so the new powerup cannot be used
					// before its hint appears.
					tapLogic.Enabled = false;
					// The coroutine runs WaitForRocketHint, which calls GoToNextStep once the wait
					// is over.
					Coroutine coroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(new object[] { WaitForRocketHint() });
					break;
				case Step.ShowTapOnPowerUp:
					tapLogic.Enabled = true;

					// Picks the first cluster that holds any powerup tile; the highlight, the tap
					// limit and the hand all use that cluster's FirstTile.
					Cluster rocketCluster = clusterizer.AllClusters.Values.Where(c => c.TilesInCluster.Any(t => t.IsPowerup)).First();
					Tile rocketTile = rocketCluster.FirstTile;

					Tutorial.HighlightTiles(new Tile[] { rocketTile });
					Tutorial.DarkenCharacter();

					tapLogic.LimitTapToTiles = new HashSet<Tile> { rocketTile };

					EventManager eventManager5 = Root.GetGlobalComponent<EventManager>();
					eventManager5.OnClusterCollected += ClusterCollected;


					Vector2 tapAreaCenter2 = Root.Instance.WorldToLocal(rocketTile.GameObject.WorldPosition);
					float tapAreaRadius2 = 75;
					hole = UITutorialUtils.CreateHoleSprite(tapAreaCenter2, tapAreaRadius2);
					hole.MouseEnabled = false;
					Root.Instance.AddChild(hole);

					Tutorial.ShowTutorialHandOnMc(hole, followableTile: rocketTile);

					InputManager.WCPInteraction interaction2 = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
					if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP
						&& (interaction2 == InputManager.WCPInteraction.Camera || interaction2 == InputManager.WCPInteraction.Tablet))
					{
						Tutorial.ShowTutorialSpeechBubble("Tutorial.PowerUpTuto_2_UWP", null, VerticalAnchor.Top, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none);
					}
					else
					{
						Tutorial.ShowTutorialSpeechBubble("Tutorial.PowerUpTuto_2", null, VerticalAnchor.Top, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none);
					}

					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{ 
						tutorialProgress = GameTrackingComponent.TutorialProgress.T4_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.Shown
					});
					break;
				case Step.ShowAfterTapMessage:
					ConfigDataTable configDataTable = Root.GetGlobalComponent<ConfigDataTable>();
					// With the flag set, the tap limit is lifted and the step advances at once.
					// EndStep checks the same flag and skips its teardown in that case.
					if (configDataTable.Config.SkipExtraStepInPowerupTuto)
					{
						tapLogic.LimitTapToTiles = null;
						GoToNextStep();
						break;
					}

					// Builds the goal hint inside a delayed call of 1500, so the highlight and
					// bubble appear after the powerup's collection has had time to play out.
					Tween.DelayedCall(1500f, _ =>
					{
						var condition = TutorialUtils.GetTileCollectionCondition();
						var yellowClusters = clusterizer.UniqueBallClusters.Where(c => c.FirstTile.Tag == condition.TileTypeToCollect);
						// The number of goal tiles still needed. For example, a target of 20 with
						// progress 12 puts 8 into the message.
						int numBalls = condition.TargetAmount - condition.Progress;

						Tutorial.DarkenCharacter();
						Tutorial.HighlightTiles(yellowClusters.SelectMany(x => x.TilesInCluster));
						// Taps are limited to every tile in the unique ball clusters whose first
						// tile carries the goal tag. If no cluster matches, the set is empty.
						var tilesToHighlight = yellowClusters.SelectMany(x => x.TilesInCluster).ToList();
						tapLogic.LimitTapToTiles = new HashSet<Tile>();
						tapLogic.LimitTapToTiles.UnionWith(tilesToHighlight);

						EventManager yellowEventManager = Root.GetGlobalComponent<EventManager>();
						yellowEventManager.OnClusterCollected += YellowClusterCollected;

						// The bubble is opened with empty text; its text field is then filled with
						// the localized string formatted with numBalls.
						var narativeUI = Tutorial.ShowTutorialSpeechBubble("", null, VerticalAnchor.Top, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none, false);
						if (narativeUI is InfoBubble bubble)
						{
							bubble.tf.HtmlText = Root.Instance.Localization.FormatString((LocId)"Tutorial.PowerUpTuto_3", numBalls);
						}

						Tracking.TutorialInteraction(new TutorialInteractionArgs
						{
							tutorialProgress = GameTrackingComponent.TutorialProgress.T5_RocketSpeedUpTutorial,
							tutorialAction = GameTrackingComponent.TutorialAction.Shown
						});

					}, null, null);
					break;
				case Step.FreePlay:
					// In free play, any tap is allowed; the step only waits for the level to
					// finish.
					EventManager eventManager6 = Root.GetGlobalComponent<EventManager>();
					eventManager6.OnLevelFinished += GoToNextStep;
					break;
				case Step.WaitForCameraAnimation:
					LevelCompleted levelCompleted = Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();
					// Keeps the reward animation from being skipped and hides the reward text
					// while the camera animation plays.
					levelCompleted.DisableSkipRewardAnimation = true;
					levelCompleted.textRewards.Visible = false;
					levelCompleted.OnCameraAnimationCompleted += GoToNextStep;
					break;
				case Step.Victory:
					string strID = this.abTestVersion == TutorialABTestVersion.A ? "Tutorial.RewardTuto_1" : "Tutorial.MickeyLevelEnd_2";
					Tutorial.ShowTutorialSpeechBubbleForStarReward(strID, ForcedCharacter);
					// Hiding the speech bubble skips the level-completed reward animation. EndStep
					// removes this handler from the menu it looks up again at that point.
					Tutorial.OnTutorialSpeechBubbleHide += Root.Instance.MenuStack.GetMenuByType<LevelCompleted>().SkipRewardAnimation;

					EventManager eventManager7 = Root.GetGlobalComponent<EventManager>();
					eventManager7.OnLevelClosed += GoToNextStep;

					Tracking.TutorialInteraction(new TutorialInteractionArgs { 
						tutorialProgress = GameTrackingComponent.TutorialProgress.T6_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.Shown
					});
					break;
			}
		}

		/// <summary>
		/// Maps the A/B version to the key used in the character table.
		/// </summary>
		private string GetCharacterName()
		{
			switch (abTestVersion)
			{
				case TutorialABTestVersion.A:
					return "C_Merlin";
				case TutorialABTestVersion.B:
					return "C_Mickey";
				default:
					throw new ArgumentOutOfRangeException($"Unknown {nameof(TutorialABTestVersion)}: {abTestVersion}!");
			}
		}

		/// <summary>
		/// Undoes the subscriptions and overlays that StartStep set up for the same step, and sends
		/// the completion tracking event where one applies.
		/// </summary>
		protected override void EndStep(Step step)
		{
			switch (CurrentStep)
			{
				case Step.WaitForLevelStart:
					EventManager eventManager = Root.GetGlobalComponent<EventManager>();
					eventManager.OnLevelStarted -= GoToNextStep;
					break;
				case Step.WaitForStageTransition:
					EventManager eventManager2 = Root.GetGlobalComponent<EventManager>();
					eventManager2.OnStageTransitionFinished -= GoToNextStep;
					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{ 
						tutorialProgress = GameTrackingComponent.TutorialProgress.T2_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED
					});
					break;
				case Step.ShowHUD:
					EventManager eventManager3 = Root.GetGlobalComponent<EventManager>();
					eventManager3.UI_OnHUDElementsShown -= GoToNextStep;
					break;
				case Step.ShowTapOnBalls:
					EventManager eventManager4 = Root.GetGlobalComponent<EventManager>();
					eventManager4.OnClusterCollected -= ClusterCollected;

					Tutorial.HideTutorialHand();
					Tutorial.HideTutorialSpeechBubble();

					// The hole is detached from its parent before it is disposed and set to null,
					// so the next tap step can create its own.
					hole.TouchTap -= GoToNextStep;
					hole.Parent.RemoveChild(hole);
					hole.Dispose();
					hole = null;

					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{ 
						tutorialProgress = GameTrackingComponent.TutorialProgress.T3_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED
					});
					break;
				case Step.ShowTapOnPowerUp:
					EventManager eventManager5 = Root.GetGlobalComponent<EventManager>();
					eventManager5.OnClusterCollected -= ClusterCollected;

					Tutorial.HideTutorialHand();
					Tutorial.HideTutorialSpeechBubble();

					hole.TouchTap -= GoToNextStep;
					hole.Parent.RemoveChild(hole);
					hole.Dispose();
					hole = null;

					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{ 
						tutorialProgress = GameTrackingComponent.TutorialProgress.T4_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED
					});

					break;
				case Step.ShowAfterTapMessage:
					if (Root.GetGlobalComponent<ConfigDataTable>().Config.SkipExtraStepInPowerupTuto)
					{
						break;
					}

					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{
						tutorialProgress = GameTrackingComponent.TutorialProgress.T5_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED
					});

					Tutorial.HideCover();
					Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
					break;
				case Step.FreePlay:
					EventManager eventManager6 = Root.GetGlobalComponent<EventManager>();
					eventManager6.OnLevelFinished -= GoToNextStep;
					break;
				case Step.WaitForCameraAnimation:
					LevelCompleted levelCompleted = Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();
					levelCompleted.OnCameraAnimationCompleted -= GoToNextStep;
					// Makes the reward animation skippable again, which lets the speech-bubble
					// handler added in Victory skip it.
					levelCompleted.DisableSkipRewardAnimation = false;
					break;
				case Step.Victory:
					EventManager eventManager7 = Root.GetGlobalComponent<EventManager>();
					eventManager7.OnLevelClosed -= GoToNextStep;
					Tutorial.OnTutorialSpeechBubbleHide -= Root.Instance.MenuStack.GetMenuByType<LevelCompleted>().SkipRewardAnimation;
					// The forced character is cleared on both this tutorial and the manager, so
					// later levels use the normal character choice.
					ForcedCharacter = null;
					characterManager.ForcedCharacter = null;
					characterManager = null;

					Tracking.TutorialInteraction(new TutorialInteractionArgs
					{ 
						tutorialProgress = GameTrackingComponent.TutorialProgress.T6_RocketSpeedUpTutorial,
						tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED
					});
					break;
			}
		}

		/// <summary>
		/// Shared by both tap steps. Each of their EndStep cases removes this handler, so only the
		/// active step's subscription is live when it fires.
		/// </summary>
		private void ClusterCollected(Cluster cluster)
		{
			Tutorial.RestoreCharacter();
			Tutorial.RestoreHighlight();
			GoToNextStep();
		}

		/// <summary>
		/// Runs after the first matching cluster is collected. It lifts the tap limit for free play
		/// and removes itself, because EndStep of ShowAfterTapMessage does not remove this handler.
		/// </summary>
		private void YellowClusterCollected(Cluster obj)
		{
			tapLogic.LimitTapToTiles = null;
			Tutorial.RestoreHighlight();
			Tutorial.RestoreCharacter();
			Tutorial.HideTutorialSpeechBubble();

			EventManager eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnClusterCollected -= YellowClusterCollected;

			GoToNextStep();
		}

		/// <summary>
		/// Checks the world's total time once per frame until the delay has passed. For example,
		/// starting at TotalTime 10.0 gives an endTime of 11.5, after which the step advances.
		/// </summary>
		private IEnumerator WaitForRocketHint()
		{
			var world = GameApplication.Instance.World;
			var endTime = world.TotalTime + waitBeforeRocketHint;
			while (world.TotalTime < endTime)
			{
				yield return null;
			}

			GoToNextStep();
		}
	}
}
