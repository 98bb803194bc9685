/*
 * Drives the pre-level screen that appears before a level starts. It lays out the goals, the level
 * label, the booster slots, an optional random-booster ad button, the event buttons and a 3D
 * character carousel, then either starts the level or returns to the main menu. OnAddedToStage
 * builds the layout from viewport measurements and wires the handlers, and OnRemovedFromStage
 * unwinds them; InitCharacterDisplay relies on the character selector and CollectionController
 * created there. Character choice flows from taps and arrow buttons through CollectionController
 * into CollectionValueChanged, which writes CharacterManager.SelectedCharacter and enables or
 * disables start. Pressing start checks lives, DLC and boosters, records tracking, then
 * StartHideAnimation tweens everything away and pops the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Ads;
using Game.Boosters;
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.Levels;
using Game.Online;
using Game.Rewards;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Quests;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.Scoring;
using Game.Tracking;
using Game.Utils;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Util;
using UserInterface.Redirections;

namespace UserInterface.Screens
{
    public class LevelIntro : UIMenu
    {
        public class Redirection : Redirections.Redirection
        {
        }
        
        /// <summary>
        /// Background template whose texture InitCharacterDisplay swaps according to the level
        /// difficulty.
        /// </summary>
        public TemplateBg bg;

        public const string kRequirementsContainerName = "requirementsContainer";
        public TopbarSlotLife topbarLife;
        public ButtonCloseScreen btnClose;
        public UIButton btnStart;
        public UIButton btnStartEvent;
        public LevelFailedBrokenHeartAnimation levelFailedBrokenHeartAnimation;
        public LevelFailedBrokenEventHeartAnimation levelFailedBrokenEventHeartAnimation;
        public LevelFailedBrokenHeartLevelChallengeAnimation levelFailedBrokenHeartLevelChallengeAnimation;
        public LevelDisplay level;

        /// <summary>
        /// Snapshot of the selector's entries taken in InitCharacterDisplay; carousel indices from
        /// CollectionController and selector events index into this array.
        /// </summary>
        private CharacterData[] allCharacters;
        private CharacterSelector characterSelector;
        public CollectionController CollectionController { get; private set; }
        /// <summary>
        /// Skill icons shown above loaded characters, keyed by the selector's character index so
        /// that load, move and unload events can find the same icon.
        /// </summary>
        private Dictionary<int,MovieClip> skillIcons = new Dictionary<int,MovieClip>();
        private DisplayObjectContainer skillIconRoot;
        private DisplayObjectContainer unlockButtonRoot;
        /// <summary>
        /// Unlock buttons keyed by character index; CharacterMoved repositions them and
        /// CharacterUnloaded removes and disposes them, the same way as the skill icons.
        /// </summary>
        private Dictionary<int, MovieClip> TLEUnlockButtons = new Dictionary<int, MovieClip>();
        
        public Textfield textGoals;
        public BoosterSlot boosterBomb;
        public BoosterSlot boosterRocket;
        public BoosterSlot boosterDiscoBall;
        public ButtonLevelIntroAd btnAd;
        public MovieClip characterAreaMask;
        public MovieClip bgRequirements;
        public UIButton btnLeft, btnRight;
        public CharacterSelectionTooltip tooltip;
        public ButtonWinStreak btnWinStreak;
        public ButtonDegradingWinStreak btnDegradingWinStreak;
        public ButtonLimitedCharacter btnLimitedCharacter;
        
        /// <summary>
        /// Set once from the constructor; it selects the Retry label and makes the show animation
        /// play the broken-heart sequence.
        /// </summary>
        private readonly bool retrying = false;
        private readonly BoosterReminderEventArgs boosterReminderEventArgs;
        

        public Textfield textEventDoubleScore;
        public Textfield textLocked;
        public UIButton btnUnlock;
        public Sprite requirementsContainer;
        public MovieClip iconEventDoubleScore;
        private LevelInfo levelInfo;
        private ItemDataTable itemDataTable;
        private CharacterManager characterManager;
        private GameAdsManager adsManager;
        private RandomBoosterRewardGiver randomBoosterManager;
        /// <summary>
        /// Rebuilt by AlignEventButtons; StartHideAnimation reads it so the hide tweens follow the
        /// same visible-button order that was used for layout.
        /// </summary>
        private UIButton[] eventButtons;
        /// <summary>
        /// Running index handed to OnBoosterAnimStarted. Each booster that actually flies into the
        /// level takes the next value, starting from 0 for this screen instance.
        /// </summary>
        private int slot;
        /// <summary>
        /// Cancellation token for the double-score icon tween; OnRemovedFromStage invokes it so the
        /// tween does not outlive the screen.
        /// </summary>
        private TweenCancellationToken tct;

        public LevelIntro(bool retrying = false, BoosterReminderEventArgs boosterReminderEventArgs = null)
        {
            // Input stays blocked from construction until the close button's intro tween completes
            // in StartShowAnimation.
            FlashTools.DisableUiInput(true);
            this.retrying = retrying;
            this.levelInfo = Root.GetGlobalComponent<LevelManager>().CurrentLevel;
            this.boosterReminderEventArgs = boosterReminderEventArgs;
            // Event-life levels use the dedicated event start button. After this swap, every later
            // use of btnStart in the class, including handlers and layout, targets btnStartEvent,
            // while the regular button stays hidden.
            if (levelInfo.Data.LifeType == CurrencyType.SideProgressEventLife)
            {
                btnStart.Visible = false;
                btnStart = btnStartEvent;
            }
            else
            {
                btnStartEvent.Visible = false;
            }
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {            
            // SuspendLayout runs before the many position changes below.
            Anchor(HorizontalAnchor.CENTER);
            SuspendLayout();
            
            // The icon and text offsets are converted to coordinates relative to the start button
            // before being reparented into it. Subtracting the button's X and Y keeps their
            // on-screen placement as long as the button is unscaled, and they then move with the
            // button's own tweens.
            var doubleScoreIconPos = new Vector2(iconEventDoubleScore.X - btnStart.X, iconEventDoubleScore.Y - btnStart.Y);
            var doubleScoreTextPos = new Vector2(textEventDoubleScore.X - btnStart.X, textEventDoubleScore.Y - btnStart.Y);
            iconEventDoubleScore.X = doubleScoreIconPos.X;
            iconEventDoubleScore.Y = doubleScoreIconPos.Y;
            textEventDoubleScore.X = doubleScoreTextPos.X;
            textEventDoubleScore.Y = doubleScoreTextPos.Y;
            
            btnStart.AddChild(iconEventDoubleScore);
            btnStart.AddChild(textEventDoubleScore);

            FlashTools.CenterPivot(textGoals);
            
            textGoals.HtmlText = Root.Instance.Localization.FormatString("UI.Goals");
            
            // Anchored from the bottom edge: the close button sits 42 units up and the start
            // button 228 (64 + 116 + 48). The unlock button shares the start button's slot.
            btnClose.Anchor(VerticalAnchor.BOTTOM, 32+10);
            btnStart.Anchor(VerticalAnchor.BOTTOM, 64 + 116 + 48);
            btnUnlock.Anchor(VerticalAnchor.BOTTOM, 64 + 116 + 48);

            topbarLife.Anchor(HorizontalAnchor.LEFT, 16);
            topbarLife.Y = 32 + Root.topNotchSize;
            topbarLife.Init(levelInfo.Data.LifeType);

            itemDataTable = Root.GetGlobalComponent<ItemDataTable>();
            characterManager = Root.GetGlobalComponent<CharacterManager>();
            
            // The three broken-heart animations are decorative overlays, so they must not swallow
            // taps meant for controls underneath them.
            levelFailedBrokenHeartLevelChallengeAnimation.MouseChildren = levelFailedBrokenHeartLevelChallengeAnimation.MouseEnabled = 
            levelFailedBrokenEventHeartAnimation.MouseChildren = levelFailedBrokenEventHeartAnimation.MouseEnabled =
            levelFailedBrokenHeartAnimation.MouseChildren = levelFailedBrokenHeartAnimation.MouseEnabled = false;
            
            // A running tutorial can hide the close button; with no tutorial the null-conditional
            // falls back to true and the button is shown.
            btnClose.Visible = Root.Instance.TutorialManager.CurrentTutorial?.CloseEnabled ?? true;
            btnStart.LabelID = retrying ? "UI.Retry" : "UI.Start";
            btnUnlock.LabelID = "UI.UnlockNow";
            btnStart.TouchTap += BtnPlay_TouchTap;
            btnClose.TouchTap += BtnClose_TouchTap;
            btnLeft.TouchTap += BtnLeft_TouchTap;
            btnRight.TouchTap += BtnRight_TouchTap;
            btnWinStreak.TouchTap += BtnWinStreak_TouchTap;
            btnDegradingWinStreak.TouchTap += BtnDegradingWinStreak_TouchTap;
            btnLimitedCharacter.TouchTap += BtnLimitedCharacter_TouchTap;
            
            btnStart.Anchor(VerticalAnchor.BOTTOM, 64 + 116 + 48);

            tooltip.Visible = false;
            btnLeft.Anchor(HorizontalAnchor.LEFT, 16);
            btnLeft.TouchEndAudio = "sfx_ui_select";
            btnRight.Anchor(HorizontalAnchor.RIGHT, 16);
            btnRight.TouchEndAudio = "sfx_ui_select";
            
            // The skill icon layer is inserted at index 0 so that the icons draw behind the rest
            // of the menu, while the unlock button layer is appended on top.
            skillIconRoot = new DisplayObjectContainer { Name = "skillIconRoot" };
            AddChildAt(skillIconRoot, 0);

            unlockButtonRoot = new DisplayObjectContainer { Name = "unlockButtonRoot" };
            AddChild(unlockButtonRoot);

            // The transparent mask spans the viewport width and starts at 55% of the viewport
            // height; it serves as the hit area for character taps and as the carousel bounds.
            characterAreaMask.Width = Stage.LocalViewport.Width;
            characterAreaMask.TouchTap += CharacterAreaTapped;
            characterAreaMask.Y = Root.Instance.LocalViewport.Height * 0.55f;
            characterAreaMask.Alpha = 0;

            // textGoals is centred vertically between the topbar and the top of the character
            // area. For example, with the topbar at 32, a viewport 2000 high and a mask 400 high,
            // the mask Y is 1100, the area top is 700, the gap is 668 and textGoals lands at 366.
            // The level label then sits at 276 and the requirements at 512.
            float shiftContentBelowY = characterAreaMask.Y - characterAreaMask.Height;
            float shiftHeight = shiftContentBelowY - topbarLife.Y;
            textGoals.Y = topbarLife.Y + shiftHeight / 2;

            level.Y = textGoals.Y - 90;
            tooltip.Y = textGoals.Y - (tooltip.GetBounds(tooltip)).Top;
            
            bgRequirements.Y = textGoals.Y + 146;
            // SetRequirements must run after bgRequirements has its final Y, because the
            // requirements container copies that position.
            SetRequirements();

            // The booster row, the ad button and the locked text all share one Y, halfway between
            // the top of the character area and the top of the start button.
            btnAd.Y =
            boosterBomb.Y =
            boosterDiscoBall.Y =
            boosterRocket.Y = textLocked.Y = characterAreaMask.Y + (btnStart.GetBounds(this).Top - characterAreaMask.Y) / 2;
            
            characterSelector = Root.GetGlobalComponent<GameLogic>().CharacterSelector;
            characterSelector.GameObject.Enabled = true;
            characterSelector.OnCharacterLoaded += CharacterLoaded;
            characterSelector.OnCharacterUnloaded += CharacterUnloaded;

            // The selector calls CharacterMoved on every carousel position change; this keeps the
            // 2D skill icons and unlock buttons glued to the 3D characters.
            characterSelector.SetCharacterPositionSetter(CharacterMoved);

            // The controller needs the mask for touch input and the selector to drive; the arrow
            // buttons are then centred vertically on the mask.
            CollectionController = new CollectionController(characterAreaMask, characterSelector);
            CollectionController.OnValueChanged += CollectionValueChanged;
            btnRight.Y = btnLeft.Y = characterAreaMask.GetBounds(this).Center.Y;

            // The slots are initialised with their lock state before Refresh reads them.
            InitBoosterSlots();
            RefreshBoosterSlots();
            
            // Both managers must be assigned before UpdateBtnAdVisibility and HasRandomBooster,
            // which dereference them.
            adsManager = Root.GetGlobalComponent<GameAdsManager>();
            randomBoosterManager = Root.GetGlobalComponent<RandomBoosterRewardGiver>();

            UpdateBtnAdVisibility();

            if (btnAd.Visible)
            {
                var playerSave = Root.GetGlobalComponent<PlayerSave>();
                // A random booster already owned is pre-selected only when the player has picked
                // no pre-level booster, so an existing choice is not overridden.
                if (HasRandomBooster() && playerSave.PreLevelBoosters.None())
                {
                    playerSave.PreLevelBoosters.Add(randomBoosterManager.CurrentRandomBooster.Type);
                }

                // The three slots shift left by half the bomb-to-rocket spacing to make room for
                // the ad button. For example, with bomb at 100 and rocket at -100 the offset is
                // 100, and every slot moves 100 to the left.
                var offset = (boosterBomb.X - boosterRocket.X) / 2;
                boosterBomb.X -= offset;
                boosterRocket.X -= offset;
                boosterDiscoBall.X -= offset;

                InitVideoButton();

                // Runs the random-booster sequence with mayWatchVideo set to false on open; only a
                // tap on the ad button runs it with video allowed.
                RandomBoosterSequence(false);
            }

            // A booster reminder that arrives with a chosen booster pre-toggles the matching slot,
            // after the slots have been initialised and refreshed above.
            if (boosterReminderEventArgs != null)
            {
                if (boosterReminderEventArgs.SelectedBoosterType != null)
                {
                    Toggle(boosterReminderEventArgs.SelectedBoosterType.Value);
                }
            }

            UpdateWinStreakBoosters();

            textLocked.Visible = false;
            btnUnlock.Visible = false;

            var levelManager = Root.GetGlobalComponent<LevelManager>();
            
            textEventDoubleScore.AntiSpillType = AntiSpillType.OpenTag;
            textEventDoubleScore.HtmlText = Root.Instance.Localization.FormatString("UI.Score");
            // The double-score badge inside the start button shows only when an event multiplies
            // this level's score.
            textEventDoubleScore.Visible = iconEventDoubleScore.Visible = Root.GetGlobalComponent<EventActivity>().IsScoreMultiplierActiveOnCurrentLevel();
            
            StartShowAnimation();
            
            // The method group resolves to the async void overload that takes the redirection, so
            // an OutOfLives redirection opens that screen over this one; any other redirection is
            // treated as blocking.
            RedirectionHandler.SetComplete<OutOfLives.Redirection>(ShowOutOfLives);
            RedirectionHandler.SetUnhandled(UnhandledRedirection.Blocking);

            EnterFrame += LevelIntro_EnterFrame;
        }

        /// <summary>
        /// On losing focus to another menu the character outline is turned off, but only while the
        /// selector still exists, since it may already be destroyed.
        /// </summary>
        public override void OnFocusOut(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusOut(actionArgs);
            if (!characterSelector.Destroyed)
            {
                characterSelector.OutlineEnabled = false;
            }
        }

        /// <summary>
        /// Feeds each frame's world delta time to the carousel controller so that scrolling and
        /// snapping advance; the null check covers frames after removal has cleared it.
        /// </summary>
        private void LevelIntro_EnterFrame(object sender, EventArgs e)
        {
            Time time = Root.Instance.Stage.World.DeltaTime;
            TimeSpan timeDelta = TimeSpan.FromMilliseconds(time.Milliseconds);

            CollectionController?.Update(time);
        }

        /// <summary>
        /// Shows the limited-character button only when a battle pass event is active and unlocked,
        /// the pass is not yet bought, an unlockable character exists, and the pass's social event
        /// is active on the current level. In every other case the button is hidden. Either way the
        /// event buttons are realigned, because their slots depend on which are visible.
        /// </summary>
        private void SetUnlockableCharacter()
        {
            var unlockableCharacter = characterManager.UnlockableCharacters().FirstOrDefault();
            var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();

            if (battlePassDataProvider.IsEventActive && battlePassDataProvider.IsUnlocked && !battlePassDataProvider.IsBattlePassPurchased && unlockableCharacter != null)
            {
                var battlePassRewarding = battlePassDataProvider.GetActiveProvider() as BattlePassRewarding;
                if (battlePassRewarding?.SocialEvent != null)
                {
                    btnLimitedCharacter.Visible = Root.GetGlobalComponent<EventActivity>().IsActiveOnCurrentLevel(battlePassRewarding.SocialEvent);
                    btnLimitedCharacter.SetCharacter(unlockableCharacter);
                }
                else
                {
                    btnLimitedCharacter.Visible = false;
                }
            }
            else
            {
                btnLimitedCharacter.Visible = false;
            }

            AlignEventButtons();
        }

        private void BtnLimitedCharacter_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input is blocked before the battle pass screen opens, so the intro cannot be tapped
            // during the transition.
            FlashTools.DisableUiInput(true);
            BuyBattlePass.ShowScreen();
        }

        /// <summary>
        /// Opens the win-streak info screen only when the button has an event. ContinueWith
        /// re-enables input after the push task ends, whatever its outcome.
        /// </summary>
        private void BtnWinStreak_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (btnWinStreak.Event != null)
            {
                FlashTools.DisableUiInput(true);

                FlashTools.PushScreenWithBlurAsync(new WinStreakEventInfo(btnWinStreak.Event, false)).ContinueWith(_ =>
                {
                    FlashTools.DisableUiInput(false);
                });
            }
        }
        
        private void BtnDegradingWinStreak_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The pattern match also filters out events of other types, so a tap does nothing
            // unless the button holds a degrading win-streak event.
            if (btnDegradingWinStreak.Event is DegradingWinStreakEvent degradingWinStreak)
            {
                FlashTools.DisableUiInput(true);
                var degradingWinStreakEventMain = new DegradingWinStreakEventMain(degradingWinStreak);
                FlashTools.PushScreenWithBlurAsync(degradingWinStreakEventMain).ContinueWith(_ => FlashTools.DisableUiInput(false));
            }
        }

        /// <summary>
        /// Adapter from the redirection callback to the awaitable overload; it is async void
        /// because the redirection handler expects a void callback.
        /// </summary>
        private async void ShowOutOfLives(OutOfLives.Redirection obj)
        {
            await ShowOutOfLives(obj.LifeType);
        }

        private async Task ShowOutOfLives(CurrencyType lifeType)
        {
            await FlashTools.PushScreenWithBlurAsync(new OutOfLives(OutOfLives.OpenLocation.LevelIntro, lifeType));
        }

        private async Task ShowOutOfTries()
        {
            await FlashTools.PushScreenWithBlurAsync(new TenLevelChallengeOutOfTries());
        }

        /// <summary>
        /// The checks run in order and the first match decides. An unavailable feature hides the
        /// button; an owned random booster shows it without needing a video; otherwise it needs a
        /// loaded "IV_RandomBooster" video and an ONLINE connection.
        /// </summary>
        private void UpdateBtnAdVisibility()
        {
            if (!randomBoosterManager.IsAvailable(levelInfo))
            {
                btnAd.Visible = false;
            }
            else if (HasRandomBooster())
            {
                btnAd.Visible = true;
            }
            else if (!adsManager.IsVideoAvailable("IV_RandomBooster"))
            {
                btnAd.Visible = false;
            }
            else if (Root.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                btnAd.Visible = false;
            }
            else
            {
                btnAd.Visible = true;
            }
        }
        
        /// <summary>
        /// True only when a current random booster exists and the inventory holds it. A null
        /// booster short-circuits before the inventory is queried.
        /// </summary>
        private bool HasRandomBooster()
        {
            if (randomBoosterManager.CurrentRandomBooster != null)
            {
                var inventory = Root.GetGlobalComponent<Inventory>();
                var hasItem =  inventory.HasItem(randomBoosterManager.CurrentRandomBooster);

                return hasItem;
            }

            return false;
        }

        private void InitVideoButton()
        {
            // Unsubscribing first keeps the handler from being attached twice, since this also
            // runs again when the reward popup closes.
            btnAd.TouchTap -= BtnAd_TouchTap;
            // With an owned booster the button becomes a ticked booster icon with a glow and has
            // no tap handler; without one it shows the watch-ad label and video icon, and a tap
            // starts the video sequence.
            if (randomBoosterManager.CurrentRandomBooster is { } randomBooster)
            {
                btnAd.BoosterType = randomBooster.Type;
                btnAd.Label = "";
                btnAd.iconVideo.Visible = false;
                btnAd.icon.Visible = btnAd.iconTick.Visible = true;
                btnAd.Refresh();
                GlowEffect.On(btnAd).Play().FireAndForget();
            }
            else
            {
                btnAd.LabelID = "UI.LevelIntroWatchAd";
                ((Textfield)btnAd.LabelSprite).FontSize = 40;
                btnAd.iconVideo.Visible = true;
                btnAd.icon.Visible = btnAd.iconTick.Visible = false;
                btnAd.TouchTap += BtnAd_TouchTap;
            }
        }

        /// <summary>
        /// Tint, scale and slot pop-ins stagger the entry: rocket at 50, bomb at 150 and disco ball
        /// at 250 after start. The close button's properties begin with delay 200, and 600 more is
        /// added below.
        /// </summary>
        private void StartShowAnimation()
        {
            Colorize.Tint(btnStart, Color32.White);
            FlashTools.AnimateTint(btnStart, 500f, 100, 0xFFFFFFFF);

            Tween.From(btnStart, 500f, new TweenProperties(new { ScaleX = 1.1f, ScaleY = 1.1f },
                    100f, Easing.Elastic.EaseOut));

            var properties = new TweenProperties(new { ScaleX = 0.9f, ScaleY = 0.9f, Alpha = 0f },
                0f, Easing.Elastic.EaseOut);
            properties.Delay = 200f;

            Tween.DelayedCall(50f, param => { boosterRocket.Show(); });
            Tween.DelayedCall(150f, param => { boosterBomb.Show(); });
            Tween.DelayedCall(250f, param => { boosterDiscoBall.Show(); });

            if (btnAd.Visible)
            {
                Tween.From(btnAd, 500f, new TweenProperties(new { ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0f },
                        300f, Easing.Back.EaseOut));
            }

            // Total delay for the close button is 800. Its OnComplete re-enables the input that
            // the constructor disabled, so the screen stays inert until the intro has mostly
            // played.
            properties.Delay += 600f;
            properties.Ease = Easing.Bounce.EaseOut;
            properties.OnComplete = _ => FlashTools.DisableUiInput(false);

            Tween.From(btnClose, 500f, properties);

            // Retry path: after exactly one consecutive loss on a level with an event score
            // multiplier, the double-score icon is tweened; a heart-break matching the level's
            // life currency plays unless lives are infinite.
            if (retrying)
            {
                var playerSave = Root.GetGlobalComponent<PlayerSave>();
                if (playerSave.SaveData.ConsecutiveLosses == 1 && Root.GetGlobalComponent<EventActivity>().IsCurrentLevelScoreMultipliedByAnyEvent())
                {
                    HideEventDoubleScoreIcon();
                }

                var lifeManager = Root.GetGlobalComponent<LifeManager>();

                if (!lifeManager.HasInfiniteLives(levelInfo.Data.LifeType))
                {
                    UpdateLevelFailedBrokenEventHeartAnimationPositionY();
                    Root.Instance.AudioGlobalActor?.StartAction("sfx_lost_life_heart_anim");

                    switch (levelInfo.Data.LifeType)
                    {
                        case CurrencyType.LevelChallengeLife:
                        {
                            levelFailedBrokenHeartLevelChallengeAnimation.Play();
                            break;
                        }
                        case CurrencyType.SideProgressEventLife:
                        {
                            levelFailedBrokenEventHeartAnimation.Play();
                            break;
                        }
                        default:
                        {
                            levelFailedBrokenHeartAnimation.Play();
                            break;
                        }
                    }

                    // After the heart animation, a player with no lives left on a non-episode
                    // level is sent straight to the OutOfLives screen; episode levels are left to
                    // the start button's out-of-tries path.
                    if (retrying && !CanPlay() && levelInfo.Type != LevelType.LEVEL_TYPE_EPISODE)
                    {
                        ShowOutOfLives(levelInfo.Data.LifeType).FireAndForget();
                    }
                }
            }
            
            Root.Instance.AudioGlobalActor?.StartAction("sfx_amb_main_menu_beach");
            Root.Instance.AudioGlobalActor?.StartAction("m_menu");
        }

        /// <summary>
        /// The heart animations go just below the lowest relevant HUD element. The check order is
        /// win-streak button, then degrading win-streak button, then the topbar. Each animation's Y
        /// is that element's bottom plus the animation's own height.
        /// </summary>
        private void UpdateLevelFailedBrokenEventHeartAnimationPositionY()
        {
            DisplayObject element  = btnWinStreak.Visible ? btnWinStreak : btnDegradingWinStreak.Visible ? btnDegradingWinStreak : topbarLife;
            float botElementY = element.GetBounds(this).Bottom;
            levelFailedBrokenHeartLevelChallengeAnimation.Y = botElementY + levelFailedBrokenHeartLevelChallengeAnimation.Height;
            levelFailedBrokenEventHeartAnimation.Y = botElementY + levelFailedBrokenEventHeartAnimation.Height;
            levelFailedBrokenHeartAnimation.Y = botElementY + levelFailedBrokenHeartAnimation.Height;
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Teardown mirrors OnAddedToStage: handlers are unsubscribed, the selector position
            // callback is cleared, the icon layers are disposed, the carousel controller is
            // disposed and nulled, and any pending double-score tween is cancelled.
            base.OnRemovedFromStage(sender, e);
            
            btnStart.TouchTap -= BtnPlay_TouchTap;
            btnClose.TouchTap -= BtnClose_TouchTap;
            btnLeft.TouchTap -= BtnLeft_TouchTap;
            btnRight.TouchTap -= BtnRight_TouchTap;
            btnWinStreak.TouchTap -= BtnWinStreak_TouchTap;
            btnDegradingWinStreak.TouchTap -= BtnDegradingWinStreak_TouchTap; 
            btnLimitedCharacter.TouchTap -= BtnLimitedCharacter_TouchTap;
            
            characterSelector.OnCharacterLoaded -= CharacterLoaded;
            characterSelector.OnCharacterUnloaded -= CharacterUnloaded;
            characterSelector.SetCharacterPositionSetter(null);
            
            EnterFrame -= LevelIntro_EnterFrame;

            RemoveChild(skillIconRoot);
            skillIconRoot.Dispose();
            skillIconRoot = null;

            RemoveChild(unlockButtonRoot);
            unlockButtonRoot.Dispose();
            unlockButtonRoot = null;

            characterAreaMask.TouchTap -= CharacterAreaTapped;

            CollectionController.OnValueChanged -= CollectionValueChanged;
            CollectionController?.Dispose();
            CollectionController = null;

            btnAd.TouchTap -= BtnAd_TouchTap;
            tct?.Invoke(false);
        }

        /// <summary>
        /// On resize the topbar, the screen centre anchor and the arrows are re-anchored, with the
        /// arrows 32 from the edges instead of the initial 16, and the event buttons are re-laid
        /// out.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            topbarLife.Anchor(HorizontalAnchor.LEFT, 16);
            topbarLife.Y = 32 + Root.topNotchSize;

            Anchor(HorizontalAnchor.CENTER);

            float btnPlayTop = btnStart.Y - btnStart.Height / 2 - 16;
            float safeContentHdPos = 16 + Root.topNotchSize;
            btnLeft.Anchor(HorizontalAnchor.LEFT, 32);
            btnRight.Anchor(HorizontalAnchor.RIGHT, 32);
            AlignEventButtons();
        }

        /// <summary>
        /// Builds one HUD requirement per active Condition on the victory condition. The background
        /// frame is picked by count, with frame index equal to the count minus one.
        /// </summary>
        private void SetRequirements()
        {
            var gameLogic = Root.GetGlobalComponent<GameLogic>();
            var victoryCondition = Root.Instance.GameLogic.VictoryCondition;
            IEnumerable<Condition> objectives = victoryCondition.GameObject.AllActiveComponents.OfType<Condition>();
            int objectiveCount = objectives.Count();
            bgRequirements.GotoAndStop(objectiveCount - 1);
            requirementsContainer = new Sprite();
            requirementsContainer.Name = kRequirementsContainerName;
            requirementsContainer.X = bgRequirements.X;
            requirementsContainer.Y = bgRequirements.Y;
            AddChild(requirementsContainer);

            int i = 0;
            foreach (Condition objective in objectives)
            {
                IngameHUDRequirement objectiveMc = new IngameHUDRequirement(objective);
                objectiveMc.ScaleX = objectiveMc.ScaleY = 1.4f;
                objectiveMc.Name = "req_" + i;
                objectiveMc.SetAmount(objective.GetRemaining());
                objectiveMc.textRequirement.Visible = objectiveMc.iconTick.Visible = false;
                requirementsContainer.AddChild(objectiveMc);

                // Objectives are centred around X = 0 with a step of the scaled icon width plus
                // 16. For example, with three objectives and a 60-wide icon at 1.4 scale, the step
                // is 100 and X is -100, 0 and 100. With two objectives it is -50 and 50.
                objectiveMc.X = (i - objectiveCount / 2f + 0.5f) * ((objectiveMc.icon.Width) * objectiveMc.ScaleX + 16);
                // Shifting up by half the scaled icon height centres the row vertically on the
                // background's Y.
                objectiveMc.Y = -objectiveMc.icon.Height * objectiveMc.ScaleY * 0.5f;
                ++i;
            }
        }

        private void InitBoosterSlots()
        {
            var tutorials = Root.GetGlobalComponent<TutorialsDataTable>();
            var playerSave = Root.GetGlobalComponent<PlayerSave>();
            
            // Main levels compare unlocks against their own number; every other level type uses
            // the count of completed levels.
            var levelId = levelInfo.Type == LevelType.Main ? levelInfo.Number : playerSave.LevelsCompleted;
            
            var bombUnlockLevel = FindUnlockLevelOfBooster(tutorials.BombTutorialLevel);
            var rocketUnlockLevel = FindUnlockLevelOfBooster(tutorials.RocketTutorialLevel);
            var discoBallUnlockLevel = FindUnlockLevelOfBooster(tutorials.DiscoBallTutorialLevel);

            // A booster whose tutorial level is not found in the table has no unlock level and
            // counts as unlocked. Otherwise it unlocks once levelId reaches the tutorial's index.
            // For example, a tutorial at index 12 keeps the slot locked on level 10.
            var isBombUnlocked = !bombUnlockLevel.HasValue || levelId >= bombUnlockLevel;
            var isRocketUnlocked = !rocketUnlockLevel.HasValue || levelId >= rocketUnlockLevel;
            var isDiscoBallUnlocked = !discoBallUnlockLevel.HasValue || levelId >= discoBallUnlockLevel;

            boosterRocket.Init(BoosterType.BoosterRocket, !isRocketUnlocked, rocketUnlockLevel);
            boosterBomb.Init(BoosterType.BoosterBomb, !isBombUnlocked, bombUnlockLevel);
            boosterDiscoBall.Init(BoosterType.BoosterDiscoBall, !isDiscoBallUnlocked, discoBallUnlockLevel);
        }

        /// <summary>
        /// The unlock level is the tutorial level's position in LevelDataTable.Levels, found by Id;
        /// a missing Id gives null rather than -1.
        /// </summary>
        private int? FindUnlockLevelOfBooster(string levelName)
        {
            var levels = Root.GetGlobalComponent<LevelDataTable>().Levels;
            var index = levels.FindIndex(levelData => levelData.Id == levelName);
            return index < 0 ? (int?)null : index;
        }

        public void RefreshBoosterSlots()
        {
            boosterRocket.Refresh();
            boosterBomb.Refresh();
            boosterDiscoBall.Refresh();
            btnAd.Refresh();
        }

        /// <summary>
        /// Only direct children that are BoosterSlot instances are searched; every slot whose type
        /// matches is toggled.
        /// </summary>
        public void Toggle(BoosterType boosterType)
        {
            Children.OfType<BoosterSlot>().Where(slot => slot.BoosterType == boosterType).ForEach(slot => slot.Toggle());
        }

        private void BtnAd_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            RandomBoosterSequence(true);
        }
        
        /// <summary>
        /// async void fire-and-forget. A granted booster is added to the pre-level list and a
        /// reward popup is pushed; when that popup leaves the stage, the ad button is rebuilt so
        /// that it now shows the booster.
        /// </summary>
        private async void RandomBoosterSequence(bool mayWatchVideo)
        {
            var sequence = new RandomBoosterVideoSequence();
            var booster = await sequence.Start(mayWatchVideo);
            
            if (booster != null)
            {
                var playerSave = Root.GetGlobalComponent<PlayerSave>();

                playerSave.PreLevelBoosters.Add(booster.Type);

                var oneBooster =
                    new QuantifiedReward(booster, 1);

                var popup = new GetReward(oneBooster, "UI.LotteryWheelRewardTitle");
                popup.RemovedFromStage += (sender, args) => InitVideoButton();
                Root.Instance.MenuStack.Push(popup);
            }
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        /// <summary>
        /// Without lives, episode levels show the out-of-tries screen and other levels show
        /// OutOfLives for the level's life currency. With lives, a missing DLC template for the
        /// character's mesh stops the start and opens the DLC popup instead.
        /// </summary>
        private void BtnPlay_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            tooltip.Visible = false;

            if (!CanPlay())
            {
                if (levelInfo.Type == LevelType.LEVEL_TYPE_EPISODE)
                {
                    ShowOutOfTries().FireAndForget();
                }
                else
                {
                    ShowOutOfLives(levelInfo.Data.LifeType).FireAndForget();
                }
            }
            else
            {
                var selectedCharacter = characterManager.SelectedCharacter;

                if (!DlcManager.Instance.IsTemplateInstalled(selectedCharacter.Mesh, out string missingDlc))
                {
                    DlcManager.Instance.ShowDLCPopup(missingDlc);
                    return;
                }

                // Detached so that a second tap during the hide animation cannot start the level
                // twice.
                btnStart.TouchTap -= BtnPlay_TouchTap;

                if (Root.Instance.MenuStack.GetMenuByType(typeof(MainMenu)) is MainMenu mainMenu)
                {
                    mainMenu.lastPlayedCharacter = selectedCharacter;
                }

                // The owned random booster is consumed only if the feature is still available for
                // this level.
                if (HasRandomBooster() && randomBoosterManager.IsAvailable(levelInfo))
                {
                    randomBoosterManager.UseCurrentBooster();
                }

                if (btnWinStreak.Event != null)
                {
                    // The current win-streak rewards are stored on Root so that the next intro can
                    // compare them in UpdateWinStreakBoosters and animate any lost boosters.
                    Root.winStreakEventPreviousBoosters = btnWinStreak.Event.Rewarding.GetCurrentProgressReward();
                }

                // The selector is fetched again from the global components here; the entry at its
                // selected index supplies the character Id for tracking.
                var characterSelector = Root.GetGlobalComponent<CharacterSelector>();
                var characterData = characterSelector.Entries[characterSelector.SelectedIndex];
                var itemName = TrackingHelperFunctions.GetItemName(characterData.Id);
                var numberOfUnlockedCharactersBeforeTheLevel = TrackingHelperFunctions.GetPlayerProgress();

                var gameTrackingComponent = Root.GetGlobalComponent<GameTrackingComponent>();
                gameTrackingComponent.SingleMissionStartedEvent(itemName, levelInfo.Data.TrackingID,
                    levelInfo.Data.LevelVersion, numberOfUnlockedCharactersBeforeTheLevel);

                StartHideAnimation();
            }
        }

        private bool CanPlay()
        {
            return Root.GetGlobalComponent<LifeManager>().CanPlay(levelInfo.Data.LifeType);
        }

        /// <summary>
        /// Input is blocked for the whole outro. The requirements container is moved into the top
        /// layer at the same screen position, so it is no longer a child of this menu when the menu
        /// is popped.
        /// </summary>
        private void StartHideAnimation()
        {
            FlashTools.DisableUiInput(true);

            var localTransform = FlashTools.LocalToOtherLocal(requirementsContainer, Layers.TopLayer, Vector2.Zero);

            requirementsContainer.X = localTransform.X;
            requirementsContainer.Y = localTransform.Y;
            Layers.TopLayer.AddChild(requirementsContainer);

            var preLevelBoostersCount = Root.GetGlobalComponent<PlayerSave>().PreLevelBoosters.Count;
            if (preLevelBoostersCount > 0)
            {
                Root.GetGlobalComponent<EventManager>().OnBeforePrelevelBoosterSequenceStarted?.Invoke(preLevelBoostersCount);
            }

            // The win-streak reward count comes from the regular win-streak event when present,
            // otherwise from the degrading one; any missing piece counts as 0.
            var winStreakBoostersCount = btnWinStreak.Event != null
                ? btnWinStreak.Event.Rewarding.GetCurrentProgressReward()?.Count ?? 0
                : btnDegradingWinStreak.Event?.Rewarding.GetCurrentProgressReward()?.Count ?? 0;
            // Booster placement is flagged whenever any pre-level or win-streak boosters will be
            // brought into the level.
            if (winStreakBoostersCount > 0 || preLevelBoostersCount > 0)
            {
                Root.GetGlobalComponent<GameLogic>().BoosterPlacementInProgress = true;
            }

            var tweens = new TweenSequence();

            // Header elements slide to Y = 0. The second TweenProperties argument rises 0, 100,
            // 200, 300, 400 and 500 across the slots, ad, start and close tweens, staggering them.
            tweens.Add(new Tween(level, 250f, new TweenProperties(new { Y = 0f}, 0f, Easing.Cubic.EaseOut)));
            tweens.Add(new Tween(textGoals, 250f, new TweenProperties(new { Y = 0f}, 0f, Easing.Cubic.EaseOut)));
            tweens.Add(new Tween(bgRequirements, 250f, new TweenProperties(new { Y = 0f}, 0f, Easing.Cubic.EaseOut)));

            tweens.Add(new Tween(skillIconRoot, 250f, new TweenProperties(new { Y = 0f}, 0f, Easing.Cubic.EaseOut)));
            tweens.Add(new Tween(unlockButtonRoot, 250f, new TweenProperties(new { Y = 0f}, 0f, Easing.Cubic.EaseOut)));

            tweens.Add(new Tween(boosterRocket, 150, new TweenProperties(new {ScaleX = 0.1f, ScaleY = 0.1f}, 0f, Easing.Cubic.EaseOut)
            {
                OnComplete = _ =>
                {
                    boosterRocket.Visible = false;
                },
                OnStart = _ =>
                {
                    // When a slot's tween starts, its ticked booster is announced with its screen
                    // position and the next slot index; it is hidden once shrunk.
                    TryStartBoosterAnim(boosterRocket);
                }
            }));

            tweens.Add(new Tween(boosterBomb, 150, new TweenProperties(new {ScaleX = 0.1f, ScaleY = 0.1f}, 100f, Easing.Cubic.EaseOut)
            {
                OnComplete = _ =>
                {
                    boosterBomb.Visible = false;
                },
                OnStart = _ =>
                {
                    TryStartBoosterAnim(boosterBomb);
                }
            }));

            tweens.Add(new Tween(boosterDiscoBall, 150, new TweenProperties(new {ScaleX = 0.1f, ScaleY = 0.1f}, 200f, Easing.Cubic.EaseOut)
            {
                OnComplete = _ =>
                {
                    boosterDiscoBall.Visible = false;
                },
                OnStart = _ =>
                {
                    TryStartBoosterAnim(boosterDiscoBall);
                }
            }));

            tweens.Add(new Tween(btnAd, 150, new TweenProperties(new {ScaleX = 0.1f, ScaleY = 0.1f}, 300f, Easing.Cubic.EaseOut)
            {
                OnComplete = _ =>
                {
                    btnAd.Visible = false;
                },
                OnStart = _ =>
                {
                    TryStartAdAnim(btnAd);
                }
            }));

            tweens.Add(new Tween(btnStart, 250, new TweenProperties(new { Y = 0f}, 400f, Easing.Cubic.EaseOut)));
            tweens.Add(new Tween(btnClose, 250, new TweenProperties(new { Y = 0f}, 500f, Easing.Cubic.EaseOut)));
            
            // Event buttons leave sideways: the first two visible ones move off the left edge by
            // twice their width, and a third moves past the right edge. This mirrors the anchors
            // used in AlignEventButtons.
            var eventButtonTp = new TweenProperties(null, 0f, Easing.Cubic.EaseOut);
            
            int i = 0;
            eventButtons.Where(b => b.Visible).ForEach(btn =>
            {
                if (i < 2)
                {
                    eventButtonTp.ToValues = new { X = -btn.Width * 2f };   
                }
                else
                {
                    eventButtonTp.ToValues = new { X = Root.Instance.LocalViewport.Width + btn.Width * 2 };
                }
                eventButtonTp.OnComplete = _ => btn.Visible = false;
                tweens.Add(new Tween(btn, 500f, eventButtonTp));
                i++;
            });
            
            // The cancellation is tied to this menu, so the sequence and its OnComplete are
            // expected not to run once the menu is gone.
            tweens.CancellationToken = this.CreateCancellation();

            // Normally LevelIntro is the top menu and is popped. If another menu sits on top, its
            // name is recorded as a Crashlytics key and everything above IngameHUD is popped
            // instead. Either way the level-start event fires and input is re-enabled.
            tweens.OnComplete = param =>
            {
                var top = Root.Instance.MenuStack.Top;
                if (top is LevelIntro)
                {
                    Root.Instance.MenuStack.Pop();
                }
                else
                {
                    FirebaseCrashlytics.Instance.SetCustomKey("LevelIntroUICrash", top.Name);
                    Root.Instance.MenuStack.PopAllAbove(typeof(IngameHUD));
                }
                Root.GetGlobalComponent<EventManager>().OnLevelStarted?.Invoke();
                FlashTools.DisableUiInput(false);
            };

            tweens.Play();
        }

        /// <summary>
        /// Announces the ad button's booster only when the button is visible and ticked, which
        /// happens only when a random booster is owned. The slot counter advances only for
        /// announced boosters.
        /// </summary>
        private void TryStartAdAnim(ButtonLevelIntroAd btnAd)
        {
            if (btnAd.Visible && btnAd.iconTick.Visible)
            {
                var center = new Vector2(btnAd.AbsoluteTranslation.X, btnAd.AbsoluteTranslation.Y);
                Root.GetGlobalComponent<EventManager>().OnBoosterAnimStarted?.Invoke(btnAd.BoosterType, center, slot);
                slot++;
            }
        }

        /// <summary>
        /// A ticked icon marks a booster selected for this level. For example, with rocket and
        /// disco ball ticked, the rocket gets slot 0 and the disco ball slot 1.
        /// </summary>
        private void TryStartBoosterAnim(BoosterSlot boosterSlot)
        {
            if (boosterSlot.iconTick.Visible)
            {
                var center = new Vector2(boosterSlot.AbsoluteTranslation.X, boosterSlot.AbsoluteTranslation.Y);
                Root.GetGlobalComponent<EventManager>().OnBoosterAnimStarted?.Invoke(boosterSlot.BoosterType, center, slot);
                slot++;
            }
        }

        private void UpdateWinStreakBoosters()
        {
            // Win-streak buttons are allowed on every level type except episode and
            // side-progress-event levels; AllowVisible is set before the buttons are aligned.
            var isVisible = levelInfo.Type != LevelType.LEVEL_TYPE_EPISODE 
                            && levelInfo.Type != LevelType.SideProgressEvent 
                            && levelInfo.Type != LevelType.SideProgressEvent;
            btnWinStreak.AllowVisible = isVisible;
            btnDegradingWinStreak.AllowVisible = isVisible;
            
            AlignEventButtons();

            if (Root.winStreakEventPreviousBoosters != null)
            {
                if (btnWinStreak.Event is WinStreakEvent winStreakEvent)
                {
                    var rewardsList = winStreakEvent.Rewarding.GetCurrentProgressReward();

                    // When the current rewards are fewer than those stored at the last start, the
                    // streak was lost. The icon first shows the stored progress, then hides each
                    // booster with a delay of (count - i) * 150 + 1500. For three boosters that is
                    // 1950, 1800 and 1650, so the last one vanishes first.
                    if (rewardsList.Count < Root.winStreakEventPreviousBoosters.Count)
                    {
                        btnWinStreak.icon.SetProgress(Root.winStreakEventPreviousBoosters);
                        for (int i = 0; i < Root.winStreakEventPreviousBoosters.Count; ++i)
                        {
                            btnWinStreak.icon.AnimateHideBooster(i, (Root.winStreakEventPreviousBoosters.Count - i) * 150 + 1500f);
                        }
                    }
                }

                // The stored rewards are cleared whether or not an animation ran, so the
                // comparison happens only once per start.
                Root.winStreakEventPreviousBoosters = null;
            }
            
            if (btnDegradingWinStreak.Event != null)
            {
                btnDegradingWinStreak.LoadIconReward();
            }
        }

        /// <summary>
        /// Visible event buttons fill slots in order: limited character, win streak, then degrading
        /// win streak. The first two are anchored left, 136 (32 * 4.25) plus their left bound; a
        /// third is anchored right.
        /// </summary>
        private void AlignEventButtons()
        {
            eventButtons = new UIButton[] { btnLimitedCharacter, btnWinStreak, btnDegradingWinStreak };

            var height = topbarLife.GetBounds(this).Bottom + 240 + 56;
            int i = 0;

            eventButtons.Where(b => b.Visible).ForEach(btn =>
            {
                if (i < 2)
                {
                    btn.Anchor(HorizontalAnchor.LEFT,
                        32 * 4.25f + btn.GetBounds(btn).Left);
                }
                else
                {
                    btn.Anchor(HorizontalAnchor.RIGHT,
                        32 * 4.25f - btn.GetBounds(btn).Right);
                }

                // Rows alternate by i % 2, 240 apart. For example, with the topbar bottom at 100
                // the base is 396, so the buttons land at 396, 636 and 396 (the third in the right
                // column), each adjusted by its own bottom bound.
                btn.Y = height + i % 2 * 240f - btn.GetBounds(btn).Bottom;
                i++;
            });
        }

        /// <summary>
        /// Requires OnAddedToStage to have run, since it uses characterSelector and
        /// CollectionController. Difficulty picks the level label frame and the background; normal
        /// levels leave textHard unchanged.
        /// </summary>
        public void InitCharacterDisplay()
        {
            if (Root.Instance.Level.Difficulty == Difficulty.EXTRA_HARD)
            {
                level.GotoAndStop("extrahard");
                bg.BgTemplateName = "Templates/BGRadial/BgPreLevelExtraHard.tx";
                level.textHard.AntiSpillType = AntiSpillType.OpenTag;
                level.textHard.HtmlText = Root.Instance.Localization.FormatString("UI.ExtraHardLevel");
            }
            else if (Root.Instance.Level.Difficulty == Difficulty.HARD)
            {
                level.GotoAndStop("hard");
                bg.BgTemplateName = "Templates/BGRadial/BgPreLevelHard.tx";
                level.textHard.AntiSpillType = AntiSpillType.OpenTag;
                level.textHard.HtmlText = Root.Instance.Localization.FormatString("UI.HardLevel");
            }
            else
            {
                bg.BgTemplateName = "Templates/BGRadial/BgPreLevelNormal.tx";
                level.GotoAndStop("normal");
            }

            level.textLevelNumber.AntiSpillType = AntiSpillType.OpenTag;
            // Argument formatting is turned off only while the level number text is built, then
            // set back to its previous value.
            bool restoreFormat = Root.Instance.Localization.MustFormatArguments;
            Root.Instance.Localization.MustFormatArguments = false;
            level.textLevelNumber.HtmlText = Root.Instance.Localization.FormatString("UI.Level_X", levelInfo.Number);
            Root.Instance.Localization.MustFormatArguments = restoreFormat;

            level.iconSkill.GotoAndStop(Root.Instance.Level.SkillType);

            allCharacters = characterSelector.Entries;
            // If the saved selection is not among the entries, the first entry is selected. The
            // carousel jumps without animation, and the arrows hide at the ends of the list.
            if (allCharacters.Any())
            {
                int selectedIndex = allCharacters.IndexOf(characterManager.SelectedCharacter);
                if (selectedIndex < 0)
                {
                    selectedIndex = 0;
                    characterManager.SelectedCharacter = allCharacters[selectedIndex];
                }

                CollectionController.JumpTo(selectedIndex);
                btnLeft.Visible = selectedIndex > 0;
                btnRight.Visible = selectedIndex < allCharacters.Length - 1;

                // With the character filter on and a specific skill required, every entry should
                // match it. If any entry does not, the level number is prefixed with an
                // invalid-data marker.
                if (Root.Instance.Level.SkillType != "ANY" && CharacterManager.EnableCharacterFilter)
                {
                    var skillTypeMatch = allCharacters.All(data => data.UI_SkillType == Root.Instance.Level.SkillType);
                    if (!skillTypeMatch)
                    {
                        level.textLevelNumber.AntiSpillType = AntiSpillType.CloseAllTags;
                        level.textLevelNumber.HtmlText = "[INVALID DATA] " + level.textLevelNumber.Text;
                    }
                }
            }
        }

        /// <summary>
        /// A pool Id resolves to the last unlocked enabled character of the pool, falling back to
        /// the pool's first enabled one. A plain Id is looked up directly, and an unknown Id gives
        /// null.
        /// </summary>
        private CharacterData PickCharacter(string characterId)
        {
            var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();

            if (characterDataTable.IsCharacterPool(characterId))
            {
                var characterDataPool = characterDataTable.CharacterPools[characterId].Select(poolData =>
                        characterDataTable.Characters[poolData.CharacterId])
                    .Where(ch => ch.Enabled);

                var unlockedCharactersInPool = CharacterManager.EnumerateUnlockedCharacters(characterDataPool);
                var characterData = unlockedCharactersInPool.LastOrDefault() ??
                                    characterDataPool.First();
                return characterData;
            }

            if (characterDataTable.Characters.TryGetValue(characterId, out var dataResult))
            {
                return dataResult;
            }

            return null;
        }

        /// <summary>
        /// Called by CollectionController when the centred entry changes. It selects that
        /// character, enables start only if the character is unlocked in the inventory, closes the
        /// tooltip and refreshes the arrows.
        /// </summary>
        private void CollectionValueChanged(int centerIndex)
        {
            characterManager.SelectedCharacter = allCharacters[centerIndex];

            var inventory = Root.GetGlobalComponent<Inventory>();

            if (!characterManager.SelectedCharacter.IsUnlockedIn(inventory))
            {
                btnStart.Enabled = false;
            }
            else
            {
                btnStart.Enabled = true;
            }

            tooltip.Hide();

            btnLeft.Visible = centerIndex > 0;
            btnRight.Visible = centerIndex < allCharacters.Length - 1;
        }

        /// <summary>
        /// Toggles the tooltip: a hidden one is added to this menu and filled with the character
        /// and any ongoing quest for it, and a visible one is hidden.
        /// </summary>
        private void ShowTooltip(CharacterData character)
        {
            if (!tooltip.Visible)
            {
                Root.GetGlobalComponent<QuestManager>().OngoingQuests.TryGetValue(character.Id, out var quest);
                AddChild(tooltip);
                tooltip.Init(character, quest);
            }
            else
            {
                tooltip.Hide();
            }
        }

        /// <summary>
        /// Skill icons are created only when the character filter is off, and once per index, so
        /// repeated load events reuse the existing icon.
        /// </summary>
        private void CharacterLoaded(object sender, CharacterSelector.CharacterChangedEventArgs args)
        {
            if (!CharacterManager.EnableCharacterFilter && !skillIcons.ContainsKey(args.Index))
            {
                var skillIcon = new IconSkill();
                skillIcon.Name = $"skillIcon_{args.Index}";
                skillIcon.GotoAndStop(allCharacters[args.Index].UI_SkillType);
                skillIconRoot.AddChild(skillIcon);
                UpdateSkillIcon(skillIcon, args.WorldPosition, args.WorldScale);
                skillIcon.Translation = CalculateIconPosition(args.WorldPosition);
                skillIcons[args.Index] = skillIcon;
            }
        }

        /// <summary>
        /// The icon and the unlock button for the unloaded index are removed from their layers,
        /// disposed and dropped from the lookup, if they exist.
        /// </summary>
        private void CharacterUnloaded(object sender, CharacterSelector.CharacterUnloadedEventArgs args)
        {
            if (skillIcons.TryGetValue(args.Index, out MovieClip skillIcon))
            {
                skillIconRoot.RemoveChild(skillIcon);
                skillIcon.Dispose();
                skillIcons.Remove(args.Index);
            }

            if (TLEUnlockButtons.TryGetValue(args.Index, out MovieClip unlockButton))
            {
                unlockButtonRoot.RemoveChild(unlockButton);
                unlockButton.Dispose();
                TLEUnlockButtons.Remove(args.Index);
            }
        }

        /// <summary>
        /// Position callback from the selector; it moves the overlays of the given index and
        /// ignores indices that have none.
        /// </summary>
        private void CharacterMoved(CharacterSelector.CharacterChangedEventArgs args)
        {
            if (skillIcons.TryGetValue(args.Index, out MovieClip skillIcon))
            {
                UpdateSkillIcon(skillIcon, args.WorldPosition, args.WorldScale);
            }

            if (TLEUnlockButtons.TryGetValue(args.Index, out MovieClip unlockButton))
            {
                UpdateUnlockButton(unlockButton, args.WorldPosition, args.WorldScale);
            }
        }

        /// <summary>
        /// The icon scale follows the character's world scale relative to the carousel entry scale,
        /// halved. For example, a world scale of 2 with an EntryScale of 2 gives 0.5, and the icon
        /// is offset 8 to the right.
        /// </summary>
        private void UpdateSkillIcon(MovieClip skillIcon, Vector3 worldPosition, Vector3 worldScale)
        {
            Vector3 localScale = worldScale * 0.5f / characterSelector.CollectionSettings.EntryScale;
            Vector3 offset = new Vector3(16, 0, 0) * localScale.X;
            skillIcon.Translation = CalculateIconPosition(worldPosition + offset);
            skillIcon.Scale = localScale;
        }

        private void UpdateUnlockButton(MovieClip btnUnlock, Vector3 worldPosition, Vector3 worldScale)
        {
            Vector3 localScale = worldScale * 0.5f / characterSelector.CollectionSettings.EntryScale;
            btnUnlock.Translation = CalculateButtonPosition(worldPosition);
            btnUnlock.Scale = localScale;
        }

        /// <summary>
        /// Converts the character's world position into the icon layer's local space, with Z set to
        /// 0.
        /// </summary>
        private Vector3 CalculateIconPosition(Vector3 worldPosition)
        {
            Vector2 localPosition = skillIconRoot.WorldToLocal(worldPosition);
            return new Vector3(localPosition, 0);
        }

        private Vector3 CalculateButtonPosition(Vector3 worldPosition)
        {
            Vector2 localPosition = unlockButtonRoot.WorldToLocal(worldPosition);
            return new Vector3(localPosition, 0);
        }
        
        /// <summary>
        /// The tap becomes a ray from the main camera, and the selector resolves which character it
        /// hits. A hit scrolls the carousel to that character, opens the tooltip when it equals the
        /// selected character, and plays the choose sound.
        /// </summary>
        private async void CharacterAreaTapped(object sender, TouchEventArgs touchEvent)
        {
            Line3 touchRay = GameMathExtension.ScreenToWorld(Stage.World.MainCamera, touchEvent.GlobalPos);
            (var tappedGameObject, var tappedCharacterIndex) = await characterSelector.Tap(touchRay);

            if (tappedCharacterIndex.HasValue)
            {
                CollectionController.ScrollTo(tappedCharacterIndex.Value);
                
                CharacterData tappedCharacter = allCharacters[tappedCharacterIndex.Value];
                if (characterManager.SelectedCharacter == tappedCharacter)
                {
                    ShowTooltip(tappedCharacter);
                }
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_choose_character");
            }
        }

        /// <summary>
        /// The arrows step the centre index by one; CollectionValueChanged hides them at the ends
        /// of the list.
        /// </summary>
        private void BtnRight_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            CollectionController.ScrollTo(CollectionController.CenterIndex + 1);
        }

        private void BtnLeft_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            CollectionController.ScrollTo(CollectionController.CenterIndex - 1);
        }
        
        /// <summary>
        /// The double-score icon is made visible and its Y is tweened to 0, with its token stored
        /// so that removal can cancel it.
        /// </summary>
        private void HideEventDoubleScoreIcon()
        {
            iconEventDoubleScore.Visible = true;
            tct = new TweenCancellationToken();
            Tween.To(iconEventDoubleScore, 500f, new TweenProperties(new { Y = 0f }, 1000f), tct);
        }

        /// <summary>
        /// The level is left only while this menu is on top: input is blocked, the quest flag for
        /// the last level win is cleared and the main menu loads. The closed event fires in every
        /// case.
        /// </summary>
        private void Close()
        {
            if (Root.Instance.MenuStack.Top == this)
            {
                FlashTools.DisableUiInput(true);
                Root.GetGlobalComponent<QuestManager>().LeftLastLevelByVictory = false;
                Root.GetGlobalComponent<LevelManager>().LoadMainMenu();
            }
            Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed?.Invoke();
        }

        /// <summary>
        /// The device back key acts through the close button.
        /// </summary>
        public override InteractiveObject BackKeyHandler
        {
            get
            {
                return this.btnClose;
            }
        }
    }
}
