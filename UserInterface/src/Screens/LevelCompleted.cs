/*
 * Runs the level-complete screen, from the reward reveal through to loading the main menu. The
 * constructor decides whether a character-token reward joins the pool rewards. OnAddedToStage then
 * builds one reward clip per reward, takes the bonus-gold widget over from the in-game HUD, and
 * winds the topbar gold and star counters back so the later flyers can raise them. It also starts
 * the camera slide-down and picks either the big-star intro or the regular intro. When the intro
 * ends, a touch launches flyers that carry the rewards to the topbar, and LeaveGame then closes
 * the level, guarded so it runs once. The token-based accessors at the end expose the same fields
 * by number.
 */
using Game;
using Game.Boosters;
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Rewards;
using Game.SaveData;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tutorials;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Tutorials;
using UserInterface.Tutorials.ALT;
using UserInterface.Utils;
using Color = Ixtarex.Engine.Color32;
using Progression = Game.Components.Progression;

namespace UserInterface.Screens
{
    /// <summary>
    /// A UIMenu whose fields can also be read and written by integer token through IFastAccess. The
    /// token map and the two switch accessors at the end of the class must stay in step.
    /// </summary>
    public class LevelCompleted : UIMenu, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Maps each class-and-member key to a token from 1 to 30. The same numbers select the
        /// cases in SetFastValue and GetFastValue, so a new field needs an entry here and a case in
        /// both switches. The new modifier hides any inherited member of this name.
        /// </summary>
        private static readonly new Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>(30)
        {
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "bg")] = 1,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "starsHolder")] = 2,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "textTTC")] = 3,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "textRewards")] = 4,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "characterUnlockProgress")] = 5,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "btnWinStreak")] = 6,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "btnDegradingWinStreak")] = 7,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "render")] = 8,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "poolRewards")] = 9,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "rewardsContainer")] = 10,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "tweenCancellationToken")] = 11,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "left")] = 12,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "StartFlyerAnimsCalled")] = 13,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "lastUnlockedCharacter")] = 14,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "rewardedCharacter")] = 15,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "showCharacterTokenReward")] = 16,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "boardEdgeFade")] = 17,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "originalClipping")] = 18,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "levelsCompleted")] = 19,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "startAnimationTweenList")] = 20,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "levelSlideDownCoroutine")] = 21,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "IsAnimationSkippable")] = 22,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "animateMoveCameraToCenterCharacterFinished")] = 23,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "cameraMovementDuration")] = 24,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "visibleEventButtons")] = 25,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "levelType")] = 26,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "OnFlyerAnimationCompleted")] = 27,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "levelCompletedBonusGold")] = 28,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "OnCameraAnimationCompleted")] = 29,
            [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Screens.LevelCompleted", "DisableSkipRewardAnimation")] = 30,
        };
        /// <summary>
        /// Resting scale of every reward clip. ShowReward and ShowCharacterTokenReward start clips
        /// at this scale, the animate-out tween shrinks them back to it, and the topbar star bounce
        /// uses it as its peak.
        /// </summary>
        private const float levelCompletedRewardEndScale = 1.4f;

        /// <summary>
        /// Full-screen backdrop. OnAddedToStage fades it in from alpha 0, and OnResize re-fits it.
        /// </summary>
        public MovieClip bg;
        /// <summary>
        /// Holder that gets the stars particle template when the rewards heading starts fading in.
        /// </summary>
        public MovieClip starsHolder;
        /// <summary>
        /// Tap prompt. Its alpha is animated in and out between phases, and OnTouchBegin and
        /// OnTouchBigStarReward fade it out.
        /// </summary>
        public Textfield textTTC;
        public UITextField textRewards;
        public CharacterUnlockProgress characterUnlockProgress;
        /// <summary>
        /// Win-streak buttons are added to the layout only when their Event is set, and shown only
        /// when that event is active on the current level.
        /// </summary>
        public ButtonWinStreak btnWinStreak;
        public ButtonDegradingWinStreak btnDegradingWinStreak;
        public MovieClip render;

        /// <summary>
        /// Bonus-gold widget owned by IngameHUD. OnAddedToStage reparents it here, and
        /// StartFlyerAnims sends a gold flyer only while it is visible.
        /// </summary>
        public LevelEndBonusGold levelCompletedBonusGold { get; private set; }

        /// <summary>
        /// After OnAddedToStage this holds the non-Gold rewards sorted by PoolRewardValue. Its
        /// order matches RewardMcs.
        /// </summary>
        private IReadOnlyList<QuantifiedReward> poolRewards;
        private Sprite rewardsContainer;
        /// <summary>
        /// Set by the first StartFlyerAnims call so that later touches or external calls return at
        /// once.
        /// </summary>
        private bool StartFlyerAnimsCalled;
        /// <summary>
        /// Both characters are set only when showCharacterTokenReward is true; otherwise they stay
        /// null and no token clip is built.
        /// </summary>
        private CharacterData lastUnlockedCharacter;
        private CharacterData rewardedCharacter;
        private bool showCharacterTokenReward;
        /// <summary>
        /// Captured by AnimateLevelSlideDown together with its starting clipping, so
        /// OnRemovedFromStage can put the clipping back. It stays null if the coroutine never ran.
        /// </summary>
        private BoardEdgeFade boardEdgeFade;
        private ClippingInfo originalClipping;
        private int levelsCompleted;
        /// <summary>
        /// Built by StartAnimation. SkipRewardAnimation walks it to play any tween not yet running.
        /// It is not built on the big-star path.
        /// </summary>
        private List<Tween> startAnimationTweenList;
        /// <summary>
        /// Handle polled by AnimateMoveCameraToCenterCharacter, which waits until it reports
        /// Destroyed before moving the camera.
        /// </summary>
        private Coroutine levelSlideDownCoroutine;
        /// <summary>
        /// Copied from the HUD's level-end sequence. When true, StartAnimation fades the tap prompt
        /// in and installs the tap-to-skip handler.
        /// </summary>
        private bool IsAnimationSkippable;
        /// <summary>
        /// Buttons in layout order: character progress, then win streak, then degrading win streak,
        /// each present only if it qualified.
        /// </summary>
        private List<UIButton> visibleEventButtons;
        private LevelType levelType;
        /// <summary>
        /// Replaced at the start of each phase (StartAnimation, Anim1Completed, StartFlyerAnims)
        /// and invoked when a phase ends, on leave and on removal. Closures read the field when
        /// they run, so they get whichever token is current at that moment.
        /// </summary>
        private TweenCancellationToken tweenCancellationToken = new TweenCancellationToken();
        /// <summary>
        /// Becomes true the first time LeaveGame runs. The flyer tasks check it after their delays
        /// and skip their animations once the screen is leaving.
        /// </summary>
        private bool left = false;

        /// <summary>
        /// One clip per entry of poolRewards, in the same order, plus a final character-token clip
        /// when rewardedCharacter is set.
        /// </summary>
        public UserInterface.MovieClips.LevelCompletedReward[] RewardMcs { get; private set; }
        /// <summary>
        /// Raised after every reward and gold flyer task has completed, posted to the application's
        /// synchronization context.
        /// </summary>
        public event Action OnFlyerAnimationCompleted;
        /// <summary>
        /// Invoked by AnimateMoveCameraToCenterCharacter once the camera has reached its level-end
        /// target.
        /// </summary>
        public Action OnCameraAnimationCompleted { get; set; }
        /// <summary>
        /// When true, taps during the regular intro are ignored instead of skipping it.
        /// </summary>
        public bool DisableSkipRewardAnimation { get; set; }

        public LevelCompleted(IReadOnlyList<QuantifiedReward> rewards, LevelType levelType)
        {
            IsKeepingBelowVisible = true;
            // levelType must be assigned before InitCharacterTokenReward runs, because that method
            // reads it to limit the token reward to Main levels.
            this.levelType = levelType;
            InitCharacterTokenReward();

            // The event buttons are display-only on this screen: they ignore the mouse and hide
            // their timers.
            btnWinStreak.MouseEnabled = btnDegradingWinStreak.MouseEnabled = false;
            btnWinStreak.timer.Visible = btnDegradingWinStreak.timer.Visible = false;
            // Depends on showCharacterTokenReward, so it must come after InitCharacterTokenReward.
            // The heading is visible if there is at least one pool reward or a token reward.
            textRewards.Visible = rewards.Any() || showCharacterTokenReward;
            poolRewards = rewards;
        }

        /// <summary>
        /// Decides whether the next character to unlock is shown as a token reward. It needs three
        /// things: the current tutorial allows it, some character is still locked, and the level is
        /// of Main type. It also records the completed-level count for the progress widget.
        /// </summary>
        private void InitCharacterTokenReward()
        {
            LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
            levelsCompleted = levelManager.LevelsCompleted;
            Progression progression = Root.GetGlobalComponent<Progression>();
            CharacterData nextUnlockedCharacter = progression.GetNextUnlockedCharacter();
            ITutorial tutorial = Root.Instance.TutorialManager.CurrentTutorial;
            // With no running tutorial the token reward is allowed by default.
            bool showTokenReward = tutorial?.ShowCharacterTokenReward ?? true;
            bool hasCharactersToUnlock = nextUnlockedCharacter != null;
            showCharacterTokenReward = showTokenReward && hasCharactersToUnlock && levelType == LevelType.Main;
            if (showCharacterTokenReward)
            {
                // Unlock levels from the previous and next characters become the endpoints of the
                // progress bar built in OnAddedToStage.
                lastUnlockedCharacter = progression.GetLastUnlockedCharacter();
                rewardedCharacter = nextUnlockedCharacter;
            }
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Builds and positions everything, then starts the camera slide and one of the two
            // intro animations. Layout and topbar changes here must happen before the intro tweens
            // reference RewardMcs.
            Anchor(HorizontalAnchor.center, 0);
            SuspendLayout();

            FlashTools.ResizeAndCenterBg(bg);

            // Centred pivots make the later scale and fade tweens grow from the middle of the
            // text. Both texts start invisible until their tweens run.
            FlashTools.CenterPivot(textTTC);
            FlashTools.CenterPivot(textRewards.tf);
            textTTC.Alpha = textRewards.Alpha = 0;

            textRewards.Label = Root.Instance.Localization.FormatString((LocId)"UI.LevelCompletedRewards");

            visibleEventButtons = new List<UIButton>();
            characterUnlockProgress.Visible = false;
            // AllowVisible stays false until StartAnimation finds the matching event active on
            // this level.
            btnWinStreak.AllowVisible = btnDegradingWinStreak.AllowVisible = false;
            btnWinStreak.Anchor(HorizontalAnchor.right, 16);
            btnDegradingWinStreak.Anchor(HorizontalAnchor.right, 16);
            
            if (showCharacterTokenReward)
            {
                // A missing character gives unlock level 0, so the bar can still be initialised.
                int lastcharacterUnlockLevel = lastUnlockedCharacter?.UnlockLevel ?? 0;
                int nextcharacterUnlockLevel = rewardedCharacter?.UnlockLevel ?? 0;
                // The widget receives one less than LevelsCompleted as its current value.
                characterUnlockProgress.Init(rewardedCharacter, lastcharacterUnlockLevel, nextcharacterUnlockLevel, levelsCompleted - 1);
                visibleEventButtons.Add(characterUnlockProgress);
            }

            // Buttons with no Event are left out of the layout entirely, so AlignEventButtons only
            // spaces the ones that can appear.
            if (btnWinStreak.Event != null)
            {
                visibleEventButtons.Add(btnWinStreak);
            }

            if (btnDegradingWinStreak.Event != null)
            {
                visibleEventButtons.Add(btnDegradingWinStreak);
            }

            AlignEventButtons();

            textTTC.AntiSpillType = AntiSpillType.Ellipsis;

            InputManager.WCPInteraction wcpInteractionType = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
            // On PS4 with directional or clicker input the prompt uses the UI.CTC string; every
            // other case uses UI.TTC.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.PS4
                && (wcpInteractionType == InputManager.WCPInteraction.DirectionalMovement
                    || wcpInteractionType == InputManager.WCPInteraction.Clicker))
            {
                textTTC.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.CTC");
            }
            else
            {
                textTTC.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.TTC");
            }

            textTTC.X = (Stage.LocalViewport.Width - textTTC.Width) / 2;

            // Places the heading 16 units above the vertical centre of the viewport, horizontally
            // centred through its centred pivot.
            textRewards.Y = Root.Instance.LocalViewport.Height / 2 - textRewards.Height - 16;
            textRewards.X = Stage.LocalViewport.Width / 2;

            rewardsContainer = new Sprite { Name = "rewardsContainer" };
            AddChild(rewardsContainer);

            // Gold entries are dropped here; the gold flyer path uses levelCompletedBonusGold
            // instead. The rest are sorted by PoolRewardValue: ActionPoint first, then Life, then
            // non-currency rewards, then any other currency. OrderBy is stable, so equal ranks
            // keep their incoming order.
            poolRewards = poolRewards.Where(y => y.Reward.Id != "Gold").OrderBy(x => PoolRewardValue(x)).ToList();
            // One slot per sorted reward plus one for the character token. For example, 2 rewards
            // plus a token gives 3 slots, filled in that order.
            RewardMcs = new LevelCompletedReward[poolRewards.Count + (rewardedCharacter == null ? 0 : 1)];
            int i = 0;
            foreach (QuantifiedReward poolReward in poolRewards)
            {
                RewardMcs[i++] = ShowReward(poolReward);
            }

            if (rewardedCharacter != null)
            {
                RewardMcs[i++] = ShowCharacterTokenReward();
            }

            // If the clips overflow the viewport, the width is clamped and ScaleY copies the
            // resulting ScaleX, keeping the aspect ratio.
            if (rewardsContainer.Width > Stage.LocalViewport.Width)
            {
                rewardsContainer.Width = Stage.LocalViewport.Width;
                rewardsContainer.ScaleY = rewardsContainer.ScaleX;
            }

            rewardsContainer.X = (Stage.LocalViewport.Width - rewardsContainer.Width) / 2;
            // Puts the row a third of the way from the heading's bottom edge down to the prompt's
            // Y as it stands at this point; textTTC.Y is reassigned a few lines later.
            rewardsContainer.Y = GameMath.Lerp(textRewards.Y + textRewards.Height, textTTC.Y, 0.33f);
            bg.Alpha = 0;
            Tween.To(bg, 1000, new { Alpha = 1f });

            IngameHUD ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;

            // Aligns the tap prompt with the HUD's skip text so both prompts share one vertical
            // spot.
            textTTC.Y = ingameHud.textSkip.Y;

            IsAnimationSkippable = ingameHud.levelEndSequence.IsSkippable;
            levelCompletedBonusGold = ingameHud.levelCompletedBonusGold;
            // Converts the widget's position from its HUD parent's space into this screen's space.
            // After reparenting it appears in the same place.
            Vector2 levelCompletedBonusGoldPositionInLevelCompleted = FlashTools.LocalToOtherLocal(levelCompletedBonusGold.Parent, this, levelCompletedBonusGold.Translation.Sizzle.XY);
            levelCompletedBonusGold.X = levelCompletedBonusGoldPositionInLevelCompleted.X;
            levelCompletedBonusGold.Y = levelCompletedBonusGoldPositionInLevelCompleted.Y;
            AddChild(levelCompletedBonusGold);

            // The gold counter is synced, then set back by the gold earned this level, then
            // frozen. The gold flyer's callback later restores the real value. For example, real
            // 500 with 40 earned shows 460 until the flyer lands.
            Topbar.Instance.topbarSC.UpdateToRealValue(true);
            Topbar.Instance.topbarSC.SetAmount(Topbar.Instance.topbarSC.GetAmount() - ingameHud.GetRewardGoldEarned(), true);
            Topbar.Instance.topbarSC.DisableUpdating = true;
            Topbar.Instance.topbarSC.Visible = Root.GetGlobalComponent<Game.Tutorials.Features>().IsGoldEnabled;

            // When an ActionPoint reward exists, the star counter is shown one lower and frozen,
            // clamped so 0 stays 0 rather than going to -1. OnTouchBigStarReward later restores
            // the real value.
            int currencyLifeRewardIndex = poolRewards.FindIndex(x => x.Reward.Id == "ActionPoint");
            if (currencyLifeRewardIndex >= 0)
            {
                long amount = Topbar.Instance.topbarStar.GetAmount() - 1;
                amount = amount == -1 ? 0 : amount;
                Topbar.Instance.topbarStar.SetAmount(amount, true);
            }

            Topbar.Instance.topbarStar.DisableUpdating = true;

            // Starts the camera slide-down right away. AnimateMoveCameraToCenterCharacter waits
            // for this coroutine to end.
            levelSlideDownCoroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(AnimateLevelSlideDown());

            // The big-star path runs only during a power-up tutorial whose A/B version is not A.
            // That path treats RewardMcs[0] as the star reward, which the sort places first when
            // an ActionPoint reward exists.
            bool canSkipPowerUpTutorial = Root.Instance.TutorialManager.CurrentTutorial is PowerupTutorial
                || Root.Instance.TutorialManager.CurrentTutorial is PowerupTutorialALT;
            if (canSkipPowerUpTutorial && ((PermanentComponent<TutorialManagerSaveData>)Root.Instance.TutorialManager).SaveData.ABVersion != TutorialABTestVersion.A)
            {
                StartBigStarAnimation();
            }
            else
            {
                StartAnimation();
            }
            Root.Instance.AudioGlobalActor?.StartAction("m_level_complete");
        }

        /// <summary>
        /// Lays out up to three event buttons in two rows 240 units apart, starting 240 below the
        /// topbar and notch. Index 0 sits right in row one, index 1 right in row two, and index 2
        /// left in row one, because i % 2 picks the row.
        /// </summary>
        private void AlignEventButtons()
        {
            float nextPosition = Topbar.Instance.Height + 16 + Root.topNotchSize + 240;
            for (int i = 0; i < visibleEventButtons.Count; i++)
            {
                UIButton button = visibleEventButtons[i];
                // The first two buttons anchor to the right edge, offset by their own left bound
                // so the visual edge lands 136 units in. Later ones anchor left, using the right
                // bound.
                if (i < 2)
                {
                    button.Anchor(HorizontalAnchor.right, 136 + button.GetBounds(button).Left);
                }
                else
                {
                    button.Anchor(HorizontalAnchor.left, 136 - button.GetBounds(button).Right);
                }
                // Subtracting the bottom bound aligns each button's bottom edge to its row line
                // rather than its origin.
                button.Y = nextPosition + i % 2 * 240 - button.GetBounds(button).Bottom;
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // Restores the clipping captured when the slide-down started; the slide-down changes
            // it.
            if (boardEdgeFade != null)
            {
                boardEdgeFade.Clipping = originalClipping;
            }

            // Stops any tweens still bound to the current token so nothing animates a removed
            // screen.
            if (!tweenCancellationToken.HasBeenInvoked)
            {
                tweenCancellationToken.Invoke(true);
            }

            // Clears the top-layer items named flyerIcon left over from the flyer animations.
            Layers.TopLayer.Children.Where(flyers => flyers.Name == "flyerIcon").ForEach(flyer => Layers.TopLayer.RemoveChild(flyer));
        }

        /// <summary>
        /// Re-centres the screen and re-fits the backdrop whenever the stage resizes.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            Anchor(HorizontalAnchor.center, 0);
            FlashTools.ResizeAndCenterBg(bg);
        }

        /// <summary>
        /// Sort key for pool rewards. ActionPoint is 0, Gold 1, Life 2, any non-currency reward 3,
        /// and any other currency type Int32.MaxValue, so those sort last.
        /// </summary>
        private static int PoolRewardValue(QuantifiedReward reward)
        {
            int rewardIndex = Int32.MaxValue;
            if (reward.Reward is Currency currency)
            {
                if (currency.Type == CurrencyType.ActionPoint)
                {
                    rewardIndex = 0;
                }
                else if (currency.Type == CurrencyType.Gold)
                {
                    rewardIndex = 1;
                }
                else if (currency.Type == CurrencyType.Life)
                {
                    rewardIndex = 2;
                }
            }
            else
            {
                rewardIndex = 3;
            }

            return rewardIndex;
        }

        /// <summary>
        /// Raises the camera rig 100 units over half a second while widening the board-edge fade.
        /// It stores the fade component and its clipping for OnRemovedFromStage.
        /// </summary>
        private IEnumerator AnimateLevelSlideDown()
        {
            CharacterSelector characterSelector = Root.GetGlobalComponent<CharacterSelector>();
            CameraComponent camera = characterSelector.Camera;
            Vector3 slideOffset = Vector3.Up * 100;
            Time slideDuration = Time.FromSeconds(0.5f);
            // Moves the camera's great-grandparent in local space, leaving the camera object free
            // for the centring move that follows.
            GameObject cameraAnimationParent = camera.GameObject.Parent.Parent.Parent;
            Vector3 endPosition = cameraAnimationParent.LocalPosition + slideOffset;
            Game.Utils.Transitioning.LinearVector3Transitioning cameraPositioning = new Game.Utils.Transitioning.LinearVector3Transitioning(cameraAnimationParent.LocalPosition, endPosition, slideDuration, true);
            // Runs 0 to 1 over the same duration as the camera move. It is added to the begin
            // percent and subtracted from the end percent.
            Game.Utils.Transitioning.LinearFloatTransitioning edgeOffsetPositioning = new Game.Utils.Transitioning.LinearFloatTransitioning(0, 1, slideDuration, true);
            boardEdgeFade = Root.GetGlobalComponent<BoardEdgeFade>();
            originalClipping = boardEdgeFade.Clipping;

            // Each frame applies the current value before advancing, so the first frame shows the
            // start position and the loop ends once the transition reports done.
            while (cameraPositioning.IsTransitioning)
            {
                cameraAnimationParent.LocalPosition = cameraPositioning.Current;
                cameraPositioning.Update(Stage.World.DeltaTime);
                boardEdgeFade.Clipping = new ClippingInfo
                {
                    BeginPercent = originalClipping.BeginPercent + edgeOffsetPositioning.Current,
                    EndPercent = originalClipping.EndPercent - edgeOffsetPositioning.Current
                };
                edgeOffsetPositioning.Update(Stage.World.DeltaTime);
                yield return null;
            }
        }

        /// <summary>
        /// Moves the camera itself to the character selector's level-end target over
        /// cameraMovementDuration. It then sets the finished flag that StartFlyerAnims waits on and
        /// fires OnCameraAnimationCompleted.
        /// </summary>
        private IEnumerator AnimateMoveCameraToCenterCharacter()
        {
            // Waits for the slide-down coroutine to be destroyed so the two camera moves run one
            // after the other rather than together.
            while (!levelSlideDownCoroutine.Destroyed)
            {
                yield return null;
            }
            CharacterSelector characterSelector = Root.GetGlobalComponent<CharacterSelector>();
            CameraComponent camera = characterSelector.Camera;
            GameObject cameraAnimationParent = camera.GameObject;
            Vector3 slideOffset = Vector3.Up * 100;

            GameObject cameraTarget = characterSelector.CameraLevelEndTarget;
            // Keeps the camera's current depth and adds the same 100-unit upward offset the
            // slide-down used.
            Vector3 endPosition = cameraTarget.WorldPosition.WithZ(cameraAnimationParent.WorldPosition.Z) + slideOffset;
            Game.Utils.Transitioning.LinearVector3Transitioning cameraPositioning = new Game.Utils.Transitioning.LinearVector3Transitioning(cameraAnimationParent.WorldPosition, endPosition, cameraMovementDuration, true);

            while (cameraPositioning.IsTransitioning)
            {
                cameraAnimationParent.WorldPosition = cameraPositioning.Current;
                cameraPositioning.Update(Stage.World.DeltaTime);
                yield return null;
            }
            animateMoveCameraToCenterCharacterFinished = true;
            OnCameraAnimationCompleted?.Invoke();
        }

        /// <summary>
        /// Builds the regular intro as one TweenSequence: optional tap prompt, rewards heading,
        /// each reward reveal, event-button drop-in, and then the win-streak reward steps. Delay
        /// accumulates in milliseconds as the steps are added.
        /// </summary>
        private void StartAnimation()
        {
            tweenCancellationToken = new TweenCancellationToken();
            float delay = 250;

            startAnimationTweenList = new List<Tween>();
            // The skip handler is attached only once the prompt has faded in, so a tap before then
            // cannot skip.
            if (IsAnimationSkippable)
            {
                TweenProperties animTTCProp = new TweenProperties(new { Alpha = 1f }, delay);
                Tween animTTC = new Tween(textTTC, 300, animTTCProp) { OnComplete = _ => TouchTap += RewardShowAnimTap };
                startAnimationTweenList.Add(animTTC);
            }

            // With no running tutorial this defaults to true. When false, only the optional prompt
            // tween is built.
            bool skipTopBar = Root.Instance.TutorialManager.CurrentTutorial?.ShowTopBarAfter ?? true;
            if (skipTopBar)
            {
                // OnStart loads the particle templates only if the heading is visible, but always
                // undarkens the board background.
                Tween textRewardsProp = new Tween(textRewards, 400, new TweenProperties(new { Alpha = 1f }, delay) { OnStart = _ =>
                {
                    if (textRewards.Visible)
                    {
                        starsHolder.Y = Root.Instance.LocalViewport.Height / 2;
                        FlashTools.LoadTemplate(textRewards, "Templates/UIParticles/LevelCompletedTextRewards.tx", 1f, false, 150, 0, FlashTools.DisplayAlign.STRETCH, true, false, false);
                        FlashTools.LoadTemplate(starsHolder, "Templates/UIParticles/LevelCompletedRewardsStars.tx", 1f, false, 150, 0, FlashTools.DisplayAlign.STRETCH, true, false, false);
                    }
                    Root.GetGlobalComponent<Game.BoardEffects.BoardEffectManager>().UndarkenBackground();
                }});
                // Bounce-in of the heading text from half size to full over 1400 ms.
                Tween textRewardsScale = new Tween(textRewards.tf, 1400, new TweenProperties(null, delay, Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut) {
                    FromValues = new { ScaleX = 0.5f, ScaleY = 0.5f }, ToValues = new { ScaleX = 1f, ScaleY = 1f }
                });
                startAnimationTweenList.Add(textRewardsProp);
                startAnimationTweenList.Add(textRewardsScale);

                // Reveals are pushed back by the camera move duration before the first reward
                // appears.
                delay += cameraMovementDuration.Milliseconds;
                for (int i = 0; i < RewardMcs.Length; i++)
                {
                    // Each call appends three tweens and advances delay by 820 ms, 560 plus 260.
                    CreateShowRewardTween(RewardMcs[i], ref delay, ref startAnimationTweenList);
                }
                // Zero-change tween used as a timed trigger. Its OnStart starts the camera
                // centring, sets the life slot type, shows the topbar, and drops in the active
                // event buttons.
                startAnimationTweenList.Add(new Tween(this, cameraMovementDuration.Milliseconds, new TweenProperties(new { }) { OnStart = _ =>
                {
                    Root.Instance.UIComponents.AddComponent<Coroutine>(AnimateMoveCameraToCenterCharacter());
                    // ReachTouchdown levels show the touchdown count in the life slot; other
                    // levels show lives.
                    Topbar.Instance.topbarLife.Init(levelType == LevelType.ReachTouchdown ? CurrencyType.TouchDownCollected : CurrencyType.Life);
                    Topbar.Instance.Show(true);
                    
                    float currentTime = 0;
                    Game.SocialEvents.EventActivity eventActivity = Root.GetGlobalComponent<Game.SocialEvents.EventActivity>();
                    // Buttons drop in from above, staggered by 150 ms in the order degrading
                    // streak, win streak, then character progress; only active ones take a step.
                    if (btnDegradingWinStreak.Event != null && eventActivity.IsActiveOnCurrentLevel<Game.SocialEvents.ConcreteEvents.DegradingWinStreakEvent>(btnDegradingWinStreak.Event))
                    {
                        btnDegradingWinStreak.AllowVisible = true;
                        btnDegradingWinStreak.iconReward.Visible = false;
                        
                        Tween.From(btnDegradingWinStreak, 300, new TweenProperties(new { Y = -characterUnlockProgress.Height }, currentTime));
                        currentTime += 150;
                    }

                    if (btnWinStreak.Event != null && eventActivity.IsActiveOnCurrentLevel<Game.SocialEvents.ConcreteEvents.WinStreakEvent>(btnWinStreak.Event))
                    {
                        btnWinStreak.AllowVisible = true;
                        // Shows the boosters saved before this win, if any, so ShowNext can step
                        // from them.
                        if (Root.winStreakEventPreviousBoosters != null)
                        {
                            btnWinStreak.icon.SetProgress(Root.winStreakEventPreviousBoosters);
                        }
                        Tween.From(btnWinStreak, 300, new TweenProperties(new { Y = -characterUnlockProgress.Height }, currentTime));
                        currentTime += 150;
                    }
                    if (showCharacterTokenReward)
                    {
                        characterUnlockProgress.Visible = true;
                        Tween.From(characterUnlockProgress, 300, new TweenProperties(new { Y = -characterUnlockProgress.Height }, currentTime));
                    }
                } }));
                // Zero-length trigger tweens at the final delay run each streak button's reward
                // step.
                if (btnDegradingWinStreak.Event != null)
                {
                    startAnimationTweenList.Add(new Tween(btnWinStreak, 0, new TweenProperties(new { }) { OnStart = _ => btnDegradingWinStreak.ShowReward(tweenCancellationToken), Delay = delay }));
                }

                if (btnWinStreak.Event != null)
                {
                    startAnimationTweenList.Add(new Tween(btnWinStreak, 0, new TweenProperties(new { }) { OnStart = _ => btnWinStreak.icon.ShowNext(), Delay = delay }));
                }
            }

            // The token passed here is the one SkipRewardAnimation and later phases invoke to
            // cancel the intro.
            TweenSequence startAnimation = new TweenSequence(startAnimationTweenList, tweenCancellationToken);
            startAnimation.OnComplete = _ => OnStartAnimationComplete();
            startAnimation.Play();
        }

        /// <summary>
        /// Shared end of both the normal and the skipped intro. It clears leftover reward tints,
        /// makes sure the camera centring starts, signals the event manager, and moves on to the
        /// wait-for-touch phase.
        /// </summary>
        private void OnStartAnimationComplete()
        {
            // Needed because a skip can cancel a reveal before its own OnComplete clears the tint.
            foreach (LevelCompletedReward levelCompletedReward in RewardMcs)
            {
                Colorize.ClearColorTransform(levelCompletedReward);
            }

            // Covers the case where the intro was skipped before the trigger tween that starts the
            // camera move ran.
            if (!animateMoveCameraToCenterCharacterFinished)
            {
                Root.Instance.UIComponents.AddComponent<Coroutine>(AnimateMoveCameraToCenterCharacter());
            }

            Root.GetGlobalComponent<EventManager>().OnShowRewardsAnimationCompleted?.Invoke();

            Anim1Completed();
        }

        /// <summary>
        /// Appends a reward's reveal to tweenList. The clip fades in at screen centre, bounces from
        /// 1.5x to 2.5x under a fading white tint, then shrinks to the resting scale while sliding
        /// back to its slot X. delay is advanced by reference for the next reward.
        /// </summary>
        private void CreateShowRewardTween(LevelCompletedReward levelCompletedReward, ref float delay, ref List<Tween> tweenList)
        {
            float finalX = levelCompletedReward.X;
            float finalY = levelCompletedReward.Y;
            // Converts the viewport's horizontal centre into the clip's parent space so the reveal
            // starts at screen centre.
            Vector2 currentPosition = FlashTools.LocalToOtherLocal(this, levelCompletedReward.Parent, new Vector2(Root.Instance.LocalViewport.Width / 2, 0));
            levelCompletedReward.X = currentPosition.X;
            Tween animateIn = new Tween(levelCompletedReward, 300, new TweenProperties(new { Alpha = 1f }, delay));

            Tween tweenShow = new Tween(levelCompletedReward, 600, new TweenProperties(null, delay, Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut) {
                FromValues = new { ScaleX = 1.5f, ScaleY = 1.5f },
                ToValues = new { ScaleX = 2.5f, ScaleY = 2.5f },
                OnStart = (param) =>
                {
                    FlashTools.LoadTemplate(levelCompletedReward.render, "Templates/UIParticles/ItemReceived.tx", 1f, false, 150, 0, FlashTools.DisplayAlign.FIT, true, false, false);
                    Colorize.Tint(levelCompletedReward, Color.White);
                    Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_reward_appears_debriefing");

                }
            });
            // The tint's alpha falls as the tween progresses. For example, at ratio 0.5 alpha is
            // 127, so the tint alpha is 128.
            tweenShow.OnUpdate = _ =>
            {
                int alpha = (int)(tweenShow.ProgressRatio * 255);
                Colorize.Tint(levelCompletedReward, Color.White.WithA((byte)(255 - alpha)));
            };
            tweenShow.OnComplete = _ =>
            {
                Colorize.ClearColorTransform(levelCompletedReward);
            };
            // The animate-out is scheduled 560 ms after the reveal's delay, and the next reward
            // 260 ms after that.
            delay += 560;

            // From values are captured now, while X is still the centred position, so the clip
            // slides from centre back to finalX.
            Tween animateOut = new Tween(levelCompletedReward, 300, new TweenProperties(null, delay, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)
            {
                FromValues = new { ScaleX = 2.5f, ScaleY = 2.5f, X = levelCompletedReward.X },
                ToValues = new { ScaleX = levelCompletedRewardEndScale, ScaleY = levelCompletedRewardEndScale, X = finalX }
            });
            delay += 260;

            tweenList.Add(animateIn);
            tweenList.Add(tweenShow);
            tweenList.Add(animateOut);
        }

        /// <summary>
        /// Power-up tutorial intro. The first reward clip grows to 3x while fading in, then settles
        /// at 2x halfway between 55% of the viewport height and the prompt. After that it waits for
        /// a tap instead of running the regular sequence.
        /// </summary>
        private void StartBigStarAnimation()
        {
            Topbar.Instance.topbarLife.UpdateToRealValue(true);

            // RewardMcs[0] is the ActionPoint reward when one exists, because PoolRewardValue
            // ranks it first.
            LevelCompletedReward starReward = RewardMcs[0];
            starReward.ScaleX = starReward.ScaleY = 2;
            float rewardsYZero = Root.Instance.LocalViewport.Height * 0.55f;
            // For example, viewport height 1000 and prompt at Y 900 give rewardsYZero 550 and a
            // middle space of 175, so the target Y is 725 before conversion to the parent's space.
            float ttcMiddleSpace = (textTTC.Y - rewardsYZero) / 2;
            float rewardFinalY = FlashTools.LocalToOtherLocal(this, starReward.Parent, new Vector2(0, rewardsYZero + ttcMiddleSpace)).Y;
            starReward.text.Visible = false;
            starReward.Alpha = 0;
            TweenSequence showStarReward = new TweenSequence(new Tween[] {
                new Tween(starReward, 300, new TweenProperties(new { ScaleX = 3f, ScaleY = 3f, Alpha = 1f }, 300)),
                new Tween(starReward, 300, new TweenProperties(new { ScaleX = 2f, ScaleY = 2f, Y = rewardFinalY }, 600))
            }, null);
            // On completion it starts the camera centring, fires the rewards-completed event,
            // fades the prompt in after a 1000 ms delay, shows the topbar, and waits for a tap.
            showStarReward.OnComplete = o =>
            {
                Root.Instance.UIComponents.AddComponent<Coroutine>(AnimateMoveCameraToCenterCharacter());
                Root.GetGlobalComponent<EventManager>().OnShowRewardsAnimationCompleted?.Invoke();
                TweenProperties textTTCProp = new TweenProperties(new { Alpha = 1f }, 1000);
                Tween.To(textTTC, 300, textTTCProp, tweenCancellationToken);
                textTTC.Visible = true;
                Topbar.Instance.Show(true);
                TouchTap += OnTouchBigStarReward;

            };
            showStarReward.Play();
        }

        /// <summary>
        /// Flies the star reward into the topbar star icon, then restores the real star count and
        /// leaves after 800 ms.
        /// </summary>
        private async void OnTouchBigStarReward(object sender, TouchEventArgs touchEvent)
        {
            // Unsubscribes first so a second tap during the flight does nothing.
            TouchTap -= OnTouchBigStarReward;

            Tween.To(textTTC, 250, new TweenProperties(new { Alpha = 0f, ScaleX = 0.9f, ScaleY = 0.9f }));

            // Reparents the clip to the top layer at the same on-screen position so it can fly
            // over the topbar.
            LevelCompletedReward flyerIcon = RewardMcs[0];
            Vector2 pos = FlashTools.LocalToOtherLocal(flyerIcon, Layers.TopLayer, Vector2.Zero);
            flyerIcon.X = pos.X;
            flyerIcon.Y = pos.Y;
            Layers.TopLayer.AddChild(flyerIcon);

            GameObject flyerIconTrail = FlashTools.LoadTemplate(flyerIcon.icon, "Templates/UIParticles/ItemTrail.tx", null, false, 150, 0, FlashTools.DisplayAlign.FIT, false, false, true);

            MovieClip topbarStarIcon = Topbar.Instance.topbarStar.icon;
            Vector2 topbarStarIconLocalToTopLayerTranslation = FlashTools.LocalToOtherLocal(topbarStarIcon, Layers.TopLayer, topbarStarIcon.Translation.Sizzle.XY);
            float initialScale = topbarStarIcon.ScaleX;
            float duration = 50;
            // The two tweens share a target and a 50 ms delay but ease Y in and X out, which bends
            // the path into a curve. The first also shrinks the clip to the icon's scale.
            List<Tween> animTween = new List<Tween>
            {
                new Tween
                {
                    Target = flyerIcon,
                    Duration = 500,
                    ToValues = new { Y = topbarStarIconLocalToTopLayerTranslation.Y, ScaleX = initialScale, ScaleY = initialScale },
                    Delay = duration,
                    Ease = Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseIn
                },
                new Tween
                {
                    Target = flyerIcon,
                    Duration = 500,
                    ToValues = new { X = topbarStarIconLocalToTopLayerTranslation.X },
                    Delay = duration,
                    Ease = Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut,
                    OnUpdate = (u) =>
                    {
                        // Keeps any 3D display inside the clip framed as it moves.
                        BdaeDisplay bdaeDisplay = flyerIcon.render.Children.OfType<BdaeDisplay>().FirstOrDefault();
                        if (bdaeDisplay != null)
                        {
                            bdaeDisplay.CameraPosY = 150 * render.ScaleY;
                        }
                    }
                }
            };
            TweenSequence flyerToStarAnim = new TweenSequence(animTween, null);
            flyerToStarAnim.Play();
            // Waits whether the flight finishes or is cancelled before cleaning up.
            await flyerToStarAnim.WhenCompleteOrCancelled();

            flyerIcon.Parent.RemoveChild(flyerIcon);
            FlashTools.AnimateBounce(topbarStarIcon, 200, initialScale, levelCompletedRewardEndScale);
            GameObject flyerStarHitParticles = FlashTools.LoadTemplate(topbarStarIcon, "Templates/UIParticles/ItemImpact.tx", null, false, 150, 0, FlashTools.DisplayAlign.FIT, false, false, false);

            // Undoes the one-star reduction made in OnAddedToStage.
            Topbar.Instance.topbarStar.UpdateToRealValue(true);
            await Task.Delay(TimeSpan.FromMilliseconds(800));
            LeaveGame();
        }

        /// <summary>
        /// Tap handler installed during the regular intro. It skips unless
        /// DisableSkipRewardAnimation is set.
        /// </summary>
        private void RewardShowAnimTap(object sender, TouchEventArgs touchEvent)
        {
            if (!DisableSkipRewardAnimation)
            {
                SkipRewardAnimation();
            }
        }

        /// <summary>
        /// Fast-forwards the intro. Every tween not yet running is started with no delay, the intro
        /// token is cancelled, and the completion path runs directly.
        /// </summary>
        public void SkipRewardAnimation()
        {
            foreach (Tween tween in startAnimationTweenList)
            {
                if (!tween.IsRunning())
                {
                    tween.Delay = 0;
                    tween.Play();
                }
            }
            // Invoked after the replays have been started, then OnStartAnimationComplete runs
            // without waiting for the sequence.
            tweenCancellationToken.Invoke(true);
            OnStartAnimationComplete();

        }

        /// <summary>
        /// Enters the wait-for-touch phase with a fresh token, replaces the skip tap with a
        /// touch-begin handler, and makes the prompt fully visible.
        /// </summary>
        private void Anim1Completed()
        {
            tweenCancellationToken = new TweenCancellationToken();
            TouchTap -= RewardShowAnimTap;
            textTTC.Alpha = 1;
            TouchBegin += OnTouchBegin;
        }

        private bool animateMoveCameraToCenterCharacterFinished = false;
        private Time cameraMovementDuration = Time.FromSeconds(1.2f);

        /// <summary>
        /// Dismisses the prompt on the first touch and starts the flyers when its fade-out ends.
        /// </summary>
        void OnTouchBegin(object s = null, TouchEventArgs touchEvent = null)
        {
            // Unsubscribing first makes this handler fire once. The 4-unit nudge gives a pressed
            // look before the fade.
            TouchBegin -= OnTouchBegin;
            textTTC.Y += 4;
            Tween.To(textTTC, 250, new TweenProperties(new { Alpha = 0f, ScaleX = 0.9f, ScaleY = 0.9f })
            {
                OnComplete = _ => StartFlyerAnims()
            });
        }

        /// <summary>
        /// Sends each reward and the bonus gold to their topbar targets and schedules LeaveGame
        /// unless manualLeave is set. Only the first call does anything.
        /// </summary>
        public async void StartFlyerAnims(object s = null, TouchEventArgs touchEvent = null, bool manualLeave = false)
        {
            if (StartFlyerAnimsCalled)
            {
                return;
            }

            StartFlyerAnimsCalled = true;
            Tween.To(textRewards, 400, new TweenProperties(new { Alpha = 0f }));
            TouchBegin -= OnTouchBegin;
            // Cancels anything left from the previous phase and starts a fresh token for the
            // flyers.
            tweenCancellationToken.Invoke(true);
            tweenCancellationToken = new TweenCancellationToken();

            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");

            // With nothing to fly, it only waits for the camera centring to finish and then
            // leaves.
            if (RewardMcs.Length == 0 && !levelCompletedBonusGold.Visible)
            {
                // wait for camera animation
                await MoreAsync.RunUntil(() => animateMoveCameraToCenterCharacterFinished, System.Threading.CancellationToken.None);
                LeaveGame();
                return;
            }

            // Flyers start 500 ms apart from 150 ms. For example, 3 rewards start at 150, 650 and
            // 1150; gold would then start at 1650, and LeaveGame would fire at 2150 + 1000 = 3150
            // ms.
            float initialDelay = 150;
            List<Task> awaitTasks = new List<Task>();
            foreach (LevelCompletedReward reward in RewardMcs)
            {
                Task rewardFlyerTask = StartRewardFlyerAnim(initialDelay, reward, 500);
                awaitTasks.Add(rewardFlyerTask);
                initialDelay += 500;
            }

            if (levelCompletedBonusGold.Visible)
            {
                Task goldFlyerTask = StartGoldFlyerAnim(initialDelay);
                awaitTasks.Add(goldFlyerTask);
                initialDelay += 500;
            }

            if (!manualLeave)
            {
                Tween.DelayedCall(initialDelay + 500 + 500, LeaveGame);
            }

            await Task.WhenAll(awaitTasks);

            // Posting to the application context raises the event there rather than on whatever
            // thread resumed the await.
            GameApplication.Instance.Context.Post(x => OnFlyerAnimationCompleted?.Invoke(), null);
        }

        /// <summary>
        /// Waits currentTime, then either hands the reward to the main menu or plays its
        /// disappear-as-flyer animation.
        /// </summary>
        private async Task StartRewardFlyerAnim(float currentTime, LevelCompletedReward reward, float waitTime)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(currentTime));
            // Infinite-lives and booster rewards are queued in MainMenu.RewardToShow and lifted to
            // the top layer instead of disappearing here.
            if (reward.Reward?.Reward is Game.Components.LifeManager.InfiniteLivesItemTimeData || reward.Reward?.Reward is Booster)
            {
                MainMenu.RewardToShow.Add(reward);

                Vector2 pos = FlashTools.LocalToOtherLocal(reward, Layers.TopLayer, Vector2.Zero);
                reward.X = pos.X;
                reward.Y = pos.Y;
                // Folds the container's scale into the clip's own scale so it keeps its apparent
                // size once it leaves the container.
                reward.ScaleX = reward.ScaleY = reward.ScaleX * reward.Parent.ScaleX;
                Layers.TopLayer.AddChild(reward);
            }
            else if (!left)
            {
                // The character-token clip skips the 50 ms fade that other rewards get before
                // flying.
                if (reward.icon.CurrentLabel != "charactertoken")
                {
                    Tween.To(reward, 50, new { Alpha = 0f }, tweenCancellationToken);
                }
                await reward.DisappearAsFlyer(currentTime + LevelCompletedReward.IconFadeTime + waitTime, tweenCancellationToken);
            }
        }

        /// <summary>
        /// Fades out the bonus-gold widget and flies gold from its icon to the topbar gold slot.
        /// The slot's callback then restores the real gold amount set back in OnAddedToStage.
        /// </summary>
        private async Task StartGoldFlyerAnim(float currentTime)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(currentTime));
            if (!left)
            {
                Tween.To(levelCompletedBonusGold, 250, new { Alpha = 0f });
                Vector2 startPos = levelCompletedBonusGold.iconSC.LocalToGlobal(Vector2.Zero);
                DisplayObjectContainer endSlot = Topbar.Instance.topbarSC.icon;
                await Root.Instance.ShowCurrencyFlyer("Gold", startPos, levelCompletedBonusGold.iconSC.ScaleX, overrideEndSlot: endSlot, callback: x => (endSlot?.Parent as TopbarSlot)?.UpdateToRealValue(false), tweenCancellationToken: tweenCancellationToken);
            }
        }

        /// <summary>
        /// Creates a hidden reward clip at the resting scale and places it in the next slot of the
        /// container.
        /// </summary>
        private LevelCompletedReward ShowReward(QuantifiedReward quantifiedReward)
        {
            LevelCompletedReward levelCompletedReward = new LevelCompletedReward(quantifiedReward);
            levelCompletedReward.ScaleX = levelCompletedReward.ScaleY = levelCompletedRewardEndScale;
            // Slot width is the scaled text width plus 16, and the clip sits in the middle of its
            // slot. For example, text width 100 at scale 1.4 gives a 156-wide slot, so the first
            // clip sits at 78 and the second at 234.
            levelCompletedReward.X = (rewardsContainer.NumChildren + 0.5f) * (levelCompletedReward.text.Width * levelCompletedReward.ScaleX + 16);
            rewardsContainer.AddChild(levelCompletedReward);
            levelCompletedReward.Alpha = 0;
            return levelCompletedReward;
        }

        /// <summary>
        /// Builds the character-token clip. It has no reward data, shows the charactertoken frame
        /// with empty text, and uses the same slot layout as ShowReward.
        /// </summary>
        private LevelCompletedReward ShowCharacterTokenReward()
        {
            LevelCompletedReward tokenReward = new LevelCompletedReward(null);
            tokenReward.icon.GotoAndStop("charactertoken");
            tokenReward.text.HtmlText = string.Empty;
            // Assumes the charactertoken frame contains a token child that itself contains a
            // render child.
            DisplayObjectContainer char3dHolder = ((tokenReward.icon.GetChildByName("token") as DisplayObjectContainer).GetChildByName("render") as DisplayObjectContainer);
            tokenReward.ScaleX = tokenReward.ScaleY = levelCompletedRewardEndScale;
            tokenReward.X = (rewardsContainer.NumChildren + 0.5f) * (tokenReward.text.Width * tokenReward.ScaleX + 16);
            rewardsContainer.AddChild(tokenReward);
            // Loads the rewarded character's model into the token and, if it has an animation
            // controller, holds it on the pose_neutral clip.
            FlashTools.LoadCharacter(char3dHolder, rewardedCharacter).GetComponent<Game.Characters.Animators.CharacterAnimationController>()?.DisableAnimatorWithClip("pose_neutral", 10);
            tokenReward.Alpha = 0;
            return tokenReward;
        }

        /// <summary>
        /// Cancels any running tweens and, the first time only, raises OnLevelClosed and loads the
        /// main menu. The exit sound plays on every call.
        /// </summary>
        public void LeaveGame(object param = null)
        {
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_skip_dialog");
            if (!tweenCancellationToken.HasBeenInvoked)
            {
                tweenCancellationToken.Invoke(true);
            }

            // Setting left before the calls makes repeated calls from the delayed call, the
            // big-star tap or the empty-reward path harmless.
            if (!left)
            {
                left = true;

                Root.GetGlobalComponent<EventManager>().OnLevelClosed?.Invoke();
                Root.GetGlobalComponent<LevelManager>().LoadMainMenu();
            }
        }
        /// <summary>
        /// Writes a field by token. Level 0 is this class, using the numbers in the token map;
        /// higher levels go to the base with the level reduced by one.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value) {
            if (level != 0) base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); else switch (token) {
                case 1:
                    bg = (MovieClip)value;
                    break;
                case 2:
                    starsHolder = (MovieClip)value;
                    break;
                case 3:
                    textTTC = (Textfield)value;
                    break;
                case 4:
                    textRewards = (UITextField)value;
                    break;
                case 5:
                    characterUnlockProgress = (CharacterUnlockProgress)value;
                    break;
                case 6:
                    btnWinStreak = (ButtonWinStreak)value;
                    break;
                case 7:
                    btnDegradingWinStreak = (ButtonDegradingWinStreak)value;
                    break;
                case 8:
                    render = (MovieClip)value;
                    break;
                case 9:
                    poolRewards = (IReadOnlyList<QuantifiedReward>)value;
                    break;
                case 10:
                    rewardsContainer = (Sprite)value;
                    break;
                case 11:
                    tweenCancellationToken = (TweenCancellationToken)value;
                    break;
                case 12:
                    left = (bool)value;
                    break;
                case 13:
                    StartFlyerAnimsCalled = (bool)value;
                    break;
                case 14:
                    lastUnlockedCharacter = (CharacterData)value;
                    break;
                case 15:
                    rewardedCharacter = (CharacterData)value;
                    break;
                case 16:
                    showCharacterTokenReward = (bool)value;
                    break;
                case 17:
                    boardEdgeFade = (BoardEdgeFade)value;
                    break;
                case 18:
                    originalClipping = (ClippingInfo)value;
                    break;
                case 19:
                    levelsCompleted = (int)value;
                    break;
                case 20:
                    startAnimationTweenList = (List<Tween>)value;
                    break;
                case 21:
                    levelSlideDownCoroutine = (Coroutine)value;
                    break;
                case 22:
                    IsAnimationSkippable = (bool)value;
                    break;
                case 23:
                    animateMoveCameraToCenterCharacterFinished = (bool)value;
                    break;
                case 24:
                    cameraMovementDuration = (Time)value;
                    break;
                case 25:
                    visibleEventButtons = (List<UIButton>)value;
                    break;
                case 26:
                    levelType = (LevelType)value;
                    break;
                case 27:
                    OnFlyerAnimationCompleted = (Action)value;
                    break;
                case 28:
                    levelCompletedBonusGold = (LevelEndBonusGold)value;
                    break;
                case 29:
                    OnCameraAnimationCompleted = (Action)value;
                    break;
                case 30:
                    DisableSkipRewardAnimation = (bool)value;
                    break;
                // A token with no field at this level throws FastAccessException.
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }
        /// <summary>
        /// Reads a field by token. It mirrors SetFastValue's level handling and token numbers, and
        /// throws the same exception for an unknown token.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level) {
            object __result;
            if (level != 0) __result = base.__n7e112281d370f3d69a0cd4d1(token, level - 1); else switch (token) {
                case 1:
                    __result = bg;
                    break;
                case 2:
                    __result = starsHolder;
                    break;
                case 3:
                    __result = textTTC;
                    break;
                case 4:
                    __result = textRewards;
                    break;
                case 5:
                    __result = characterUnlockProgress;
                    break;
                case 6:
                    __result = btnWinStreak;
                    break;
                case 7:
                    __result = btnDegradingWinStreak;
                    break;
                case 8:
                    __result = render;
                    break;
                case 9:
                    __result = poolRewards;
                    break;
                case 10:
                    __result = rewardsContainer;
                    break;
                case 11:
                    __result = tweenCancellationToken;
                    break;
                case 12:
                    __result = left;
                    break;
                case 13:
                    __result = StartFlyerAnimsCalled;
                    break;
                case 14:
                    __result = lastUnlockedCharacter;
                    break;
                case 15:
                    __result = rewardedCharacter;
                    break;
                case 16:
                    __result = showCharacterTokenReward;
                    break;
                case 17:
                    __result = boardEdgeFade;
                    break;
                case 18:
                    __result = originalClipping;
                    break;
                case 19:
                    __result = levelsCompleted;
                    break;
                case 20:
                    __result = startAnimationTweenList;
                    break;
                case 21:
                    __result = levelSlideDownCoroutine;
                    break;
                case 22:
                    __result = IsAnimationSkippable;
                    break;
                case 23:
                    __result = animateMoveCameraToCenterCharacterFinished;
                    break;
                case 24:
                    __result = cameraMovementDuration;
                    break;
                case 25:
                    __result = visibleEventButtons;
                    break;
                case 26:
                    __result = levelType;
                    break;
                case 27:
                    __result = OnFlyerAnimationCompleted;
                    break;
                case 28:
                    __result = levelCompletedBonusGold;
                    break;
                case 29:
                    __result = OnCameraAnimationCompleted;
                    break;
                case 30:
                    __result = DisableSkipRewardAnimation;
                    break;
                default:
                throw new Ixtarex.Aspects.FastAccessException(token);
            }
            return __result;
        }
        /// <summary>
        /// Looks up a key in this class's map. If found, it packs the depth into bits 24 and up;
        /// for example, textTTC at level 1 gives 3 | 1 &lt;&lt; 24 = 16777219. If not found, it
        /// asks UIMenu with the level increased by one.
        /// </summary>
        protected static int __n177da98a3b3a92668ec8f95f(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) {
            int __result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out __result)) __result = UIMenu.geh(fastTokenKey, level + 1); else __result |= level << 24;
            return __result;
        }
    }
}
