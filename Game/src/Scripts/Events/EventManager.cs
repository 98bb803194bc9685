/*
 * Gathers in one component the callback slots that other game code raises and subscribes to for
 * board, level, narrative, booster, store and UI happenings, including requests for the UI to act.
 * Publishers invoke a property and subscribers attach to it, so the object each property holds is
 * the state the two sides share. Requests that need an answer pass either a
 * TaskCompletionSource<bool> for the handler to complete or a callback such as Action<Vector3?> or
 * Action<FlyerReturnParameters> for the handler to call. FlyerParameters bundles the settings for
 * a CreateFlyer request, and GameRestartCause labels why the game restarts.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Game.Boosters;
using Game.Components;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Game.Flyer;
using Game.Items;
using Game.Online;
using Game.Scripts.Stages;
using Stage = Game.Scripts.Stages.Stage;
using Game.Utils;
using Game.Rewards;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Game.Scripts.TapLogic;
using Ixtarex.Engine.UI.Flash.Display;
using Game.DataTables;
using Game.Scripts.PaintArea;

namespace Game.Scripts.Events
{
	/// <summary>
	/// Every slot here is a plain read-write delegate property rather than an event, so any holder
	/// of the instance can invoke it, and assigning with = instead of += drops every handler
	/// already attached.
	/// </summary>
	public class EventManager : Component, IFastAccess
	{
		/// <summary>
		/// Pairs a narrative id with a character id; its shape matches CharacterUnlockedParameters
		/// below, but the two are distinct types and not interchangeable.
		/// </summary>
		public class PoiCharacterUnlockedParameters
		{
			public string NarrativeId { get; set; }

			public string CharacterId { get; set; }
		}

		public class CharacterUnlockedParameters
		{
			public string NarrativeId { get; set; }

			public string CharacterId { get; set; }
		}
		/// <summary>
		/// Apart from the DeferredAction slots, each property starts as null, so a publisher must
		/// check for null (for example with ?.Invoke) when nothing has subscribed yet; += on a
		/// property reads the current delegate, combines the new handler in and writes the result
		/// back through the setter.
		/// </summary>
		[FastProperty] public Action<Tile> OnMoved { get; set; }
		[FastProperty] public Action<Cluster> OnClusterCollected { get; set; }
		[FastProperty] public Action<Tile> OnTileHighlighted { get; set; }
		[FastProperty] public Action OnHighlightEnded { get; set; }
		[FastProperty] public Action<Tile, bool> OnTileCollected { get; set; }
		[FastProperty] public Action<string> OnTileCollectionAnimationStarted { get; set; }
		[FastProperty] public Action<string> OnTileCollectionAnimationComplete { get; set; }
		[FastProperty] public Action<Stage> OnStageTransitionStarted { get; set; }
		[FastProperty] public Action<Stage> OnStageTransitionFinished { get; set; }
		[FastProperty] public Action<Tile> OnTileDiscarded { get; set; }
		[FastProperty] public Action<Tile> OnTileAdded { get; set; }
		[FastProperty] public Action<Tile> OnTileAddedDisposable { get; set; }
		[FastProperty] public Action<Tile> OnTileRemoved { get; set; }
		[FastProperty] public Action<Tile, Tile> OnTileReplacing { get; set; }
		[FastProperty] public Action<string, int> OnCollectValueChanged { get; set; }
		[FastProperty] public Action<Tile> OnComboSpawned { get; set; }
		[FastProperty] public Action<Tile> OnRewardSpawned { get; set; }
		[FastProperty] public Action<GameObject, GameObject> OnJokerReplaced { get; set; }
		[FastProperty] public Action<Cluster, bool> BeforeClusterCollectionStarted { get; set; }

		[FastProperty] public Action OnUnfreezeBoard { get; set; }
		[FastProperty] public Action OnSkillButtonPressed { get; set; }
		[FastProperty] public Action<BoosterType, Vector2, int> OnBoosterAnimStarted { get; set; }
		[FastProperty] public Action OnPoofEffectStared { get; set; }
		[FastProperty] public Action<Poi> OnPoiChanged { get; set; }
		[FastProperty] public Action<Cluster> OnSkillActivated { get; set; }
		[FastProperty] public Action OnSkillOver { get; set; }
		[FastProperty] public Action OnSkillOverTotally { get; set; }
		[FastProperty] public Action OnExplosion { get; set; }
		[FastProperty] public Action OnFailSafeShuffleStarted { get; set; }
		[FastProperty] public Action<OutOfMovesEventArgs> OnOutOfMoves { get; set; }
		[FastProperty] public Action OnMoveCounterChanged { get; set; }
		[FastProperty] public Action OnMovesPurchased { get; set; }
		[FastProperty] public EventHandler<LevelFinishedEventArgs> OnLevelFinished { get; set; }

		/// <summary>
		/// Builds a fresh observable on each read, and nothing is attached to OnLevelFinished until
		/// Subscribe is called; at that point a handler is added, and disposing the subscription
		/// removes it again. Select drops the sender and passes on only the LevelFinishedEventArgs.
		/// Two subscribers each get their own handler, and each sees every raise that happens while
		/// it is subscribed.
		/// </summary>
		public IObservable<LevelFinishedEventArgs> WhenLevelFinished => Observable.FromEventPattern<LevelFinishedEventArgs>(
												h => OnLevelFinished += h, h => OnLevelFinished -= h)
																				   .Select(x => x.EventArgs);

		[FastProperty] public EventHandler<LevelFinishedEventArgs> OnLevelEndSequenceFinished { get; set; }
		[FastProperty] public Action OnLevelClosed { get; set; }
		[FastProperty] public Action OnLevelStarted { get; set; }
		[FastProperty] public Action<GameObject> OnCharacterLandedOnTopScene { get; set; }
		[FastProperty] public Action<GameRestartEventArgs> OnGameRestart { get; set; }
		[FastProperty] public Action<bool> OnHideStartButton { get; set; }
		[FastProperty] public Action OnReshowStartButton { get; set; }
		[FastProperty] public Action<CaptainPlanet.ConnectionStatus, string> OnCaptainPlanetStatusArrived { get; set; }
		[FastProperty] public Action<PaintAreaBase> OnPaintAreaActivated { get; set; }

		[FastProperty] public Action UI_Init { get; set; }
		/// <summary>
		/// The handler answers through the Action&lt;Vector3?&gt; it receives instead of through a
		/// return value; null is a legal answer, so callers have to handle HasValue being false.
		/// </summary>
		[FastProperty] public Action<string, Action<Vector3?>> UI_GetPosition { get; set; }
		/// <summary>
		/// The caller creates this TaskCompletionSource&lt;bool&gt; and awaits its Task, while the
		/// subscribed UI completes it with the result, so the caller's continuation stays suspended
		/// until a handler sets that result.
		/// </summary>
		[FastProperty] public Action<TaskCompletionSource<bool>, string> UI_ShowYesNoPopup { get; set; }
		[FastProperty]
		public Action<TaskCompletionSource<bool>, string, bool, string> UI_ShowOKPopup
		{
			get;
			set;
		}
		[FastProperty] public Action<TaskCompletionSource<bool>, string, bool> UI_ShowRetryPopup { get; set; }
		[FastProperty]
		public Action<TaskCompletionSource<bool>, string, bool, bool> UI_ShowConnectingPopup
		{
			get;
			set;
		}
		[FastProperty]
		public Action<TaskCompletionSource<bool>, string, string> UI_ShowTransactionFailed
		{
			get;
			set;
		}
		[FastProperty] public Action<TaskCompletionSource<bool>, string> UI_ShowGenericError { get; set; }
		[FastProperty] public Action UI_ShowQuitGamePopup { get; set; }
		[FastProperty] public Action<TaskCompletionSource<bool>, long> UI_ShowIAP { get; set; }
		[FastProperty] public Action<CharacterData> UI_ShowGetCharacter { get; set; }
		[FastProperty] public Action<BitmapData, IReward> UI_FillBitmapData { get; set; }
		[FastProperty] public Action<List<QuantifiedReward>, string> UI_ShowPurchaseSummary { get; set; }
		[FastProperty] public Action<IEnumerable<Manhattan.Installation>> UI_ShowDLCPopup { get; set; }
		[FastProperty] public Action UI_ShowPostFinalLevel { get; set; }
		[FastProperty] public Action OnLevelTransitionFinished { get; set; }

		[FastProperty] public Action UI_HammerTime { get; set; }
		[FastProperty] public Action UI_RowClearerTime { get; set; }
		[FastProperty] public Action UI_ColumnClearerTime { get; set; }
		[FastProperty] public Action<bool> UI_OnHammerActivate { get; set; }
		[FastProperty] public Action UI_OnSkillChargeActivated { get; set; }
		[FastProperty] public Action UI_OnSkillChargeDeactivated { get; set; }
		[FastProperty] public Action UI_OnBoardRearrangeActivated { get; set; }
		[FastProperty] public Action UI_OnBoardRearrangeDeactivated { get; set; }
		[FastProperty] public Action UI_OnBoardRearrangeFinished { get; set; }
		[FastProperty] public Action UI_OnClearingBoosterAnimationFinished { get; set; }

		[FastProperty] public Action<NarrativeTransitionEventArgs> NarrativeTransition { get; set; }
		[FastProperty] public Action<EnterMainMenuEventArgs> OnEnterMainMenu { get; set; }
		/// <summary>
		/// Created eagerly, unlike the plain Action slots, so the property is never null on a fresh
		/// instance; the same holds for OnPoiCustomizationAddedToStage and
		/// OnCaptainPlanetInitialized.
		/// </summary>
		[FastProperty] public DeferredAction<Map> MainMenuMapCreated { get; set; } = new DeferredAction<Map>();
		[FastProperty] public Action OnMainMenuButtonsShown { get; set; }
		[FastProperty] public Action UI_OnLevelRequirementsHidden { get; set; }
		[FastProperty] public Action UI_OnHUDElementsShown { get; set; }
		[FastProperty] public Action UI_HandleDeepLinkRedirect { get; set; }

		[FastProperty] public Action<IInventoryItem> OnItemAdded { get; set; }
		[FastProperty] public Action<IInventoryItem> OnItemRemoved { get; set; }

		[FastProperty] public Action<CharacterData> OnCharacterUnlocked { get; set; }
		[FastProperty] public Action<List<CampaignDataTable.PoiData>> OnPOIsUnlocked { get; set; }
		[FastProperty] public Action<bool> OnSetBoostersVisible { get; set; }
		[FastProperty] public Action OnPauseEnabledChanged { get; set; }
		[FastProperty] public Action OnRedirectionSet { get; set; }

		[FastProperty] public Action<string, Vector3, Action<GameObject>> CreateVFX { get; set; }

		/// <summary>
		/// Describes one CreateFlyer request. It is a mutable class, so changing an instance after
		/// passing it on also changes what every holder of that reference sees. The copy
		/// constructor gives an independent top-level copy.
		/// </summary>
		public class FlyerParameters
		{
			/// <summary>
			/// The underlying values are Linear 0, SmoothStep 1 and Path 2; new instances default
			/// to SmoothStep.
			/// </summary>
			public enum FlyerMovementType
			{
				Linear,
				SmoothStep,
				Path
			}

			public string TemplateFilename { get; set; } = null;
			public string PathTemplateFilename { get; set; } = null;

			public FlyerPosition StartPosition { get; set; }

			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			private Vector3? _introPosition;
			public Vector3? IntroPosition { get => _introPosition; set => _introPosition = value; }

			public FlyerPosition TargetPosition { get; set; } = null;
			/// <summary>
			/// Read from the GameSettings global component each time an instance is constructed, so
			/// GameApplication.Instance and its World must already exist. Being a float copy, it is
			/// not affected by a later change to TileFlySpeed.
			/// </summary>
			public float FlySpeed { get; set; } = GameApplication.Instance.World.GetGlobalComponent<GameSettings>().TileFlySpeed;
			public Time FlyDurationOverride { get; set; } = Time.Zero;
			public Time IntroDelay { get; set; } = Time.Zero;
			public Time OutroDelay { get; set; } = Time.Zero;
			public FlyerMovementType MovementType { get; set; } = FlyerMovementType.SmoothStep;
			public EaseHelper EaseHelper { get; set; } = null;
			public bool UseRandomOffsetCurve { get; set; } = true;
			public string SfxAction { get; set; } = null;
			public bool TopLayer { get; set; } = true;
			public bool DisableRotation { get; set; } = false;
			public Ixtarex.Engine.CreateOptions MoverCreateOptions { get; set; } = Ixtarex.Engine.CreateOptions.Local;
			public Action OnComplete { get; set; } = null;

			/// <summary>
			/// Left at default(CancellationToken) unless set, and a default token can never be
			/// cancelled.
			/// </summary>
			public CancellationToken CancellationToken { get; set; }

			public FlyerParameters()
			{

			}

			/// <summary>
			/// Field initializers still run before this body, so building a copy also reads
			/// GameSettings for FlySpeed before that value is overwritten. The copy is shallow:
			/// StartPosition, TargetPosition, EaseHelper and OnComplete keep pointing at the same
			/// objects. The copied CancellationToken observes the same source, so cancelling that
			/// source is seen by both instances. Passing null throws NullReferenceException on the
			/// first property read.
			/// </summary>
			public FlyerParameters(FlyerParameters flyerParameters)
			{
				TemplateFilename = flyerParameters.TemplateFilename;
				PathTemplateFilename = flyerParameters.PathTemplateFilename;
				StartPosition = flyerParameters.StartPosition;
				TargetPosition = flyerParameters.TargetPosition;
				IntroPosition = flyerParameters.IntroPosition;
				FlySpeed = flyerParameters.FlySpeed;
				FlyDurationOverride = flyerParameters.FlyDurationOverride;
				IntroDelay = flyerParameters.IntroDelay;
				OutroDelay = flyerParameters.OutroDelay;
				MovementType = flyerParameters.MovementType;
				EaseHelper = flyerParameters.EaseHelper;
				UseRandomOffsetCurve = flyerParameters.UseRandomOffsetCurve;
				SfxAction = flyerParameters.SfxAction;
				TopLayer = flyerParameters.TopLayer;
				DisableRotation = flyerParameters.DisableRotation;
				MoverCreateOptions = flyerParameters.MoverCreateOptions;
				OnComplete = flyerParameters.OnComplete;
				CancellationToken = flyerParameters.CancellationToken;
			}
		}

		/// <summary>
		/// Passed back through the Action&lt;FlyerReturnParameters&gt; callback of CreateFlyer,
		/// which lets the caller learn FlyTime only after the handler calls back.
		/// </summary>
		public class FlyerReturnParameters
		{
			public Time FlyTime { get; set; }
		}

		/// <summary>
		/// The handler receives the settings plus a callback, so the result arrives through that
		/// callback, possibly later, rather than as a return value.
		/// </summary>
		[FastProperty] public Action<FlyerParameters, Action<FlyerReturnParameters>> CreateFlyer { get; set; }
		[FastProperty] public Action BoardDarkeningOver { get; set; }
		[FastProperty] public Action BoardDarkened { get; set; }
		[FastProperty] public Action<string> OnNarrativeCompleted { get; set; }
		[FastProperty] public Action<string> OnNarrativeFinished { get; set; }
		[FastProperty] public Action<SyncTransactionResult, TransactionHandler.TransactionType, string, int, string> OnTransactionFinishedWithResult { get; set; }
		[FastProperty] public Action OnStoryPhotosLoaded { get; set; }
		[FastProperty] public Action<TaskCompletionSource<bool>> OnHandleNoInternet { get; set; }
		[FastProperty] public Action<SocialManager.SNSType> OnAccountLinkerFinished { get; set; }
		[FastProperty] public Action<string> OnLevelIntroLoaded { get; set; }
		[FastProperty] public Action OnLevelIntroClosed { get; set; }
		[FastProperty] public Action OnShowRewardsAnimationCompleted { get; set; }
		[FastProperty] public Action<bool> OnBoosterBuyFinished { get; set; }
		[FastProperty] public Action OnShowCharacterProgress { get; set; }
		[FastProperty] public Action TutorialReset { get; set; }
		[FastProperty] public DeferredAction OnPoiCustomizationAddedToStage { get; set; } = new DeferredAction();
		[FastProperty] public Action OnShowNarrativeSpeechBubble { get; set; }
		[FastProperty] public Action OnHideNarrativeSpeechBubble { get; set; }
		[FastProperty] public Action UI_OnHammerDeactivate { get; set; }
		[FastProperty] public Action UI_OnRowClearerDeactivate { get; set; }
		[FastProperty] public Action UI_OnColumnClearerDeactivate { get; set; }
		[FastProperty] public Action<NarrativeStep> OnNarrativeStep { get; set; }
		[FastProperty] public DeferredAction<bool> OnCaptainPlanetInitialized { get; set; } = new DeferredAction<bool>();
		[FastProperty] public Action OnFailsafeShuffleFailed { get; set; }
		[FastProperty] public Action<int> OnLevelChanged { get; set; }
		[FastProperty] public Action OnGameStarted { get; set; }
		[FastProperty] public Action OnBoosterPlacementStarted { get; set; }
		[FastProperty] public Action OnBoosterPlacementFinished { get; set; }
		[FastProperty] public Action OnAllBoosterPlacementFinished { get; set; }
		[FastProperty] public Action<int> OnBeforePrelevelBoosterSequenceStarted { get; set; }
		[FastProperty] public Action OnAfterHestiaApplied { get; set; }
		/// <summary>
		/// The setter is internal, and += on a property goes through the setter. Code outside this
		/// assembly can therefore read and invoke this slot, but it cannot subscribe to it or
		/// replace it.
		/// </summary>
		[FastProperty] public Action<QuantifiedReward> OnLevelEndRewardAddedToInventory { get; internal set; }
		[FastProperty] public Action OnBattlePassScreenOpened { get; set; }
		[FastProperty] public Action OnBattlePassScreenClosed { get; set; }
		[FastProperty] public Action OnTLELevelEndFlowStarted { get; set; }
		[FastProperty] public Action OnBattlePassEventStartedShown { get; set; }
		[FastProperty] public Action OnEventStatusStartedClosed { get; set; }
		[FastProperty] public Action OnEventMainOpened { get; set; }
		[FastProperty] public Action<string> OnIrisAssetDownloaded { get; set; }
		[FastProperty] public Action OnAvailableActionPointCostReached { get; set; }
		[FastProperty] public Action OnNewPostProgressLevelsAdded { get; set; }
		[FastProperty] public Action<bool> OnPostProgressLevelsRefreshed { get; set; }
		[FastProperty] public Action<BoosterType> OnBoosterUsed { get; set; }
		[FastProperty] public Action<Tile> OnPowerUpTriggered { get; set; }

		/// <summary>
		/// Declaration order fixes the underlying numbers, from LevelFailed 0 through EndlessEvent
		/// 6. Inserting a value in the middle renumbers every later one wherever those numbers are
		/// stored or compared.
		/// </summary>
		public enum GameRestartCause
		{
			/// <summary>
			/// The player failed level, runs out of moves
			/// </summary>
			LevelFailed,
			/// <summary>
			/// The player succeed the level, cleared all items, gets rewards
			/// </summary>
			LevelSucceed,

			/// <summary>
			/// The player succeed the level with action point reward, gets rewards
			/// </summary>
			LevelSucceedWithActionPointReward,
			/// <summary>
			/// Invoked on login/logout, etc
			/// </summary>
			ProfileReload,
			/// <summary>
			/// Invoked on login/logout, etc
			/// </summary>
			ProfileReset,
			/// <summary>
			/// Invoked on normal exit (when the player press home button, not playing in background)
			/// </summary>
			NormalExit,
			EndlessEvent
		}
	}
}
