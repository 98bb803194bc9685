/*
 * Runs the overlay shown during a level: the moves counter, the requirement icons, the character
 * skill display, the pause button, the five booster buttons, the quest progress bar and the gold
 * panels shown at level end. The constructor builds the booster button array. OnAddedToStage lays
 * everything out, subscribes to EventManager and either pushes LevelIntro or raises OnLevelStarted
 * itself. LevelStarted then builds the requirement icons and starts tracking moves, and
 * CharacterLoaded sets up the skill display and quest state. HandleLevelEnd attaches to the
 * LevelEndSequence, whose Success and Finished states drive the end presentation. The
 * LevelFinished flag, the levelEndTweens list and the ObjectiveTargets map are shared across these
 * stages; OnRemovedFromStage and Dispose undo the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Game.Boosters;
using Game.Components;
using Game.Scripts;
using Game.Items;
using Game.Characters;
using Game.Components.PiggyBank;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Rewards;
using Game.Inventories;
using Game.DataTables;
using Game.Scripts.BoardElements;
using Game.LevelEnd;
using Game.Online;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using UserInterface.Utils;
using UserInterface.Tutorials;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.Scoring;
using Ixtarex.VSS;
using Game.Tutorials;
using Ixtarex.Aspects;

namespace UserInterface.Screens
{
    /// <summary>
    /// The constructor reads bgHolder, fxHolder and the booster buttons without creating them, so
    /// these public child fields must already be assigned once the base UIMenu constructor has run.
    /// </summary>
    public class IngameHUD : UIMenu
    {
        /// <summary>
        /// Resting scale of the requirement icons; AnimateObjectiveTarget also uses it as the base
        /// scale when it bounces a target.
        /// </summary>
        private const float kRequirementsScale = 1.15f;
        public MovieClip movesReminderCover;
        public SkillDisplay skillDisplay;
        public SkillDisplayOriginal skillDisplayOriginal;
        /// <summary>
        /// Static, so every HUD instance shares one value. Each constructor overwrites it from
        /// config, and it picks which of the two skill display controls is shown, positioned and
        /// animated.
        /// </summary>
        [Debug("ABTest")]
        public static bool UseOriginalSkillDisplay { get; set; }

        public BgRequirements bgRequirements;
        public BgMoves bgMoves;
        public IngameHUDTextMovesTitle textMovesTitle;
        public IngameHUDTextMovesAmount textMovesAmount;
        public ButtonSettings btnPause;
        public IngameHUDHammerButton btnHammer;
        public IngameHUDSkillChargeButton btnSkillCharge;
        public IngameHUDBoardRearrangeButton btnBoardRearrange;
        public IngameHUDRowClearerButton btnRowClearer;
        public IngameHUDColumnClearerButton btnColumnClearer;
        public QuestProgress questProgress;
        public LevelEndBonusGold levelCompletedBonusGold;
        public LevelEndPiggyGold levelCompletedPiggyGold;
        public MovieClip bgHolder;
        public MovieClip fxHolder;
        public Textfield textSkip;
        public ButtonSoftTutorial btnSoftTutorial;
        public MovieClip bottomMask;
        private Hammer hammerBooster;
        private SkillChargeBooster skillChargeBooster;
        private BoardRearrangeBooster boardRearrangeBooster;
        private RowClearerBooster rowClearerBooster;
        private ColumnClearerBooster columnClearerBooster;
        private Sprite labelLayer;
        private Inventory inventory;
        /// <summary>
        /// Maps a tile tag to the HUD clip that collected tiles fly toward. SetRequirements and
        /// SetTutorialRequirements fill it per TileCollectionCondition, and LevelStarted adds the
        /// "LevelEndBombing" key for the moves amount. AnimateObjectiveTarget reads it.
        /// </summary>
        public Dictionary<string, MovieClip> ObjectiveTargets { get; } = new Dictionary<string, MovieClip>();
        /// <summary>
        /// Maps a character's RequiredTag to the world position of the active skill display, filled
        /// by InitSkillDisplay.
        /// </summary>
        public Dictionary<string, Vector3> SkillTargets { get; } = new Dictionary<string, Vector3>();
        /// <summary>
        /// Null until the first hint is shown; HintShown compares it with the world clock to space
        /// hint bubbles by at least MinimumTimeBetweenHintBubbles.
        /// </summary>
        private Ixtarex.Engine.Time? lastHintShown = null;
        /// <summary>
        /// Same order as the victory conditions. ShowRequirementsOnStart indexes it in step with
        /// the children of the "requirementsContainer" clip, so both must list the conditions in
        /// the same order.
        /// </summary>
        private List<IngameHUDRequirement> requirementIcons = new List<IngameHUDRequirement>();
        public EncouragementHandler EncouragementHandler { get; private set; }
        /// <summary>
        /// When false, EnableBoosters does nothing at all, neither disabling nor re-enabling input.
        /// </summary>
        public bool CanEnableBoosters { get; set; } = true;
        private IngameCharacterTooltip ingameCharacterTooltip;
        /// <summary>
        /// Set to true by HandleLevelEnd and back to false when the sequence reaches Finished.
        /// While true, hints, skill tooltips and the skill display restore after a skill are
        /// suppressed.
        /// </summary>
        private bool LevelFinished = false;

        private long goldAmountAtStart;
        
        /// <summary>
        /// Running total behind the bonus gold label: set by the base gold handler, then increased
        /// by each move reward.
        /// </summary>
        private int levelCompletedBonusGoldCurrentAmount;
        /// <summary>
        /// Counts down while the piggy gold label animates; it is a float because each update
        /// subtracts a fractional step.
        /// </summary>
        private float levelCompletedPiggyGoldCurrentAmount;
        
        /// <summary>
        /// Created only when the level end sequence reaches Success. Handlers add the end
        /// animations to it so that a skip tap can kill them all at once.
        /// </summary>
        private List<Ixtarex.Engine.UI.Animation.Tween> levelEndTweens;

        /// <summary>
        /// Cancels the running quest progress slide before ShowQuestProgress or HideQuestProgress
        /// starts a new one, so two slides never fight over X.
        /// </summary>
        private TweenCancellationToken questProgressTweenCancellationToken;
        /// <summary>
        /// True only when the character has a quest that is not yet fulfilled; ShowQuestProgress
        /// shows the bar only in that case.
        /// </summary>
        private bool isCharacterQuestActive;

        private GameObject characterNode;
        private EasyOnlineComponent easyOnline;
        private bool isSoftTutorialActive;
        /// <summary>
        /// Kept in a field so ShowSoftTutorial can detach the previous handler before adding a new
        /// one, and OnRemovedFromStage can detach it too.
        /// </summary>
        private TouchEventHandler OnSoftTutorialButtonTap;
        private string hammerSFX = "sfx_bonus_hammer";
        /// <summary>
        /// Whichever skill display control is active, typed as Control so callers can treat both
        /// kinds the same way.
        /// </summary>
        public Control UsedSkillDisplay => UseOriginalSkillDisplay ? (Control) skillDisplayOriginal : skillDisplay;
        public bool levelEndSequenceSkipped { get; private set; }
        
        /// <summary>
        /// Resolved again on every access, not cached.
        /// </summary>
        private CharacterManager characterManager => Root.GetGlobalComponent<CharacterManager>();
        public LevelEndSequence levelEndSequence { get; private set; }

        /// <summary>Contains all the boosters buttons in order.</summary>
        private ButtonActivateBooster[] boosterButtons;

        public IngameHUD()
        {
            // The HUD object itself takes no mouse input; its children decide for themselves
            // unless they are disabled too.
            this.MouseEnabled = false;

            // Layer that ignores input. OnAddedToStage inserts it at child index 0, so it sits
            // behind every other HUD element.
            this.labelLayer = new Sprite
            {
                MouseChildren = false,
                MouseEnabled = false
            };

            // The level end background and particle holders are purely visual and must never
            // swallow taps meant for the board or the skip handler.
            this.bgHolder.MouseChildren = this.bgHolder.MouseEnabled = this.fxHolder.MouseChildren = this.fxHolder.MouseEnabled = false;
            
            // Must run before anything reads UseOriginalSkillDisplay, since layout and event setup
            // branch on it.
            UpdateMemberUseOriginalSkillDisplay();

            this.boosterButtons = new ButtonActivateBooster[] { btnHammer, btnSkillCharge, btnBoardRearrange, btnRowClearer, btnColumnClearer };
        }

        /// <summary>Update the <see cref="UseOriginalSkillDisplay"/> with <see cref="ConfigData.UseOriginalSkillDisplay"/> value if possible.</summary>
        private void UpdateMemberUseOriginalSkillDisplay()
        {
            // If the config table or its Config is missing, the flag falls back to false and the
            // newer skill display is used.
            ConfigDataTable tableConfig = Root.GetGlobalComponent<ConfigDataTable>();  
            ConfigDataTable.ConfigData configData = tableConfig?.Config;

            if (configData != null)
                UseOriginalSkillDisplay = configData.UseOriginalSkillDisplay;
            else
            {
                string err = $"{nameof(configData)} is {configData}!";
                UseOriginalSkillDisplay = false;
            }
        }
        private void SetPauseButtonVisible()
        {
            // With no tutorial running the button is shown; a tutorial hides it by setting
            // PauseEnabled to false.
            this.btnPause.Visible = Root.Instance.TutorialManager.CurrentTutorial?.PauseEnabled ?? true;
        }
        /// <summary>
        /// Builds one requirement icon per active victory condition. The list is cleared first, so
        /// idx always equals Count and each condition gets a new icon. The icons are laid out
        /// centred under bgRequirements, and the intro animation then starts.
        /// </summary>
        private void SetRequirements()
        {
            this.requirementIcons.Clear();
            
            int idx = 0;
            IEnumerable<Condition> conditions = Root.Instance.GameLogic.VictoryCondition.GameObject.AllActiveComponents.OfType<Condition>();
            // Held as a float so the centring formula below keeps the half step. With 3 conditions
            // the factors are -1, 0 and +1 times (width + 16); with 2 they are -0.5 and +0.5.
            float max = conditions.Count();
            foreach (Condition condition in conditions)
            {
                IngameHUDRequirement req = null;
                if (idx == this.requirementIcons.Count)
                {
                    req = new IngameHUDRequirement(condition);

                    req.Name = "req_" + idx;

                    req.X = ((float)idx - max / 2f + 0.5f) * (req.Width + 16);
                    // Shifts the icon up by half its icon height so it is centred vertically on
                    // the background's origin.
                    req.Y = -req.icon.Height / 2;
                    req.icon.ScaleX = req.icon.ScaleY = kRequirementsScale;
                    // Starts transparent. ShowRequirementsOnStart reveals it when the flying copy
                    // lands, or AnimShowHUDElements fades it in.
                    req.Alpha = 0;

                    this.bgRequirements.AddChild(req);
                    this.requirementIcons.Add(req);
                }
                else
                {
                    req = this.requirementIcons[idx];
                }

                if (condition is TileCollectionCondition tileReq)
                {
                    // If two conditions collect the same tile type, the later icon replaces the
                    // earlier one as the fly-to target.
                    this.ObjectiveTargets[tileReq.TileTypeToCollect] = req;
                }
                idx++;
            }

            // Selects the background frame sized for this number of requirements: frame 0 for one
            // icon, frame 2 for three.
            this.bgRequirements.GotoAndStop(this.requirementIcons.Count - 1);
            ShowRequirementsOnStart();
        }
        /// <summary>
        /// Builds the same centred icons for levels whose tutorial hides the requirement intro.
        /// There is no fly-in animation here, so the "requirements hidden" event is raised directly
        /// at the end.
        /// </summary>
        private void SetTutorialRequirements()
        {
            this.requirementIcons.Clear();
            IEnumerable<Condition> conditions = Root.Instance.GameLogic.VictoryCondition.GameObject.AllActiveComponents.OfType<Condition>();

            int max = conditions.Count();
            int idx = 0;
            foreach (Condition condition in conditions)
            {
                IngameHUDRequirement req = new IngameHUDRequirement(condition);

                req.Name = "req_" + idx;

                req.X = ((float)idx - max / 2f + 0.5f) * (req.Width + 16);
                req.Y = -req.icon.Height / 2;
                req.icon.ScaleX = req.icon.ScaleY = kRequirementsScale;
                req.Alpha = 0;

                this.bgRequirements.AddChild(req);

                if (condition is TileCollectionCondition tileReq)
                {
                    this.ObjectiveTargets[tileReq.TileTypeToCollect] = req;
                }

                idx++;

                this.requirementIcons.Add(req);
            }

            // max is an int here, but max / 2f in the layout formula still yields a float, so the
            // centring matches SetRequirements.
            this.bgRequirements.GotoAndStop(max - 1);

            // Listeners of this event would otherwise wait for OnRequirementsAnimatedToPlace,
            // which this path never reaches.
            Root.GetGlobalComponent<EventManager>().UI_OnLevelRequirementsHidden?.Invoke();
        }
        /// <summary>
        /// Subscribes the HUD to the skill lifecycle events, initialises whichever skill display is
        /// active, and records its world position as the target for the character's skill tag.
        /// Dispose removes these subscriptions; each call adds them again.
        /// </summary>
        public void InitSkillDisplay(Character character)
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnSkillButtonPressed += OnSkillTriggered;
            eventManager.OnSkillOverTotally += OnSkillAnimationEnded;
            eventManager.OnSkillActivated += OnSkillActivated;
            eventManager.OnClusterCollected += OnClusterCollected; 

            
            if (UseOriginalSkillDisplay)
            {
                skillDisplayOriginal.Init(character);
                if (character != null)
                {
                    // Converts the display's own Translation to world space, so skill particles
                    // for this tag fly to where the display is on screen.
                    SkillTargets[character.RequiredTag] = skillDisplayOriginal.LocalToWorld(skillDisplayOriginal.Translation.Sizzle.XZ);
                }
                skillDisplayOriginal.OnSkillGathered += SkillDisplay_OnSkillGathered;
            }
            else
            {
                skillDisplay.Init(character);
                if (character != null)
                {
                    SkillTargets[character.RequiredTag] = skillDisplay.LocalToWorld(skillDisplay.Translation.Sizzle.XZ);
                }
                skillDisplay.OnSkillGathered += SkillDisplay_OnSkillGathered;
            }
        }
        /// <summary>
        /// Activating a skill and collecting a cluster can both advance the character quest, so
        /// each one re-checks progress.
        /// </summary>
        private void OnSkillActivated(Cluster cluster) => InitQuestProgress();
        private void OnClusterCollected(Cluster cluster) => InitQuestProgress();
        
        /// <summary>
        /// Once the skill is gathered, a tooltip saying it is not ready would be stale, so it is
        /// closed.
        /// </summary>
        private void SkillDisplay_OnSkillGathered()
        {
            HideIngameSkillTooltip();
        }

        /// <summary>
        /// Listens for taps on the whole HUD; the handler works out whether the tap landed near the
        /// character.
        /// </summary>
        private void InitSkillTooltipOnTap(Character character)
        {
            this.TouchTap += IngameHUD_TouchTap;
        }

        /// <summary>
        /// Projects the character node to overlay coordinates and tests the tap against a box above
        /// it. With offset 140 the box spans 140 units left and right of the character and 420
        /// units upward, ending at the character's point.
        /// </summary>
        private void IngameHUD_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            float tooltipSize = RenderTarget.ScreenRenderTarget.Height / 4f;
            
            Vector2 posScreen = Stage.World.MainCamera.WorldToScreenRatio(this.characterNode.WorldPosition);
            // WorldToScreenRatio gives a fraction of the screen; scaling it by the viewport size
            // turns it into overlay units, the same space as touchEvent.GlobalPos.
            Vector2 posOverlay = posScreen * Stage.GlobalViewportSize;

            float offset = 140;
            Rectangle callRect = new Rectangle(posOverlay.X - offset, posOverlay.Y - 3 * offset, offset * 2, 3 * offset);
            bool isCornerTaped = callRect.ContainsPoint(touchEvent.GlobalPos);

            if (isCornerTaped)
            {
                // The tap is tracked even when no tooltip ends up opening.
                Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.GAMEPLAY_TAP_ON_CHARACTER);
                
                bool isCharacterExecuting = this.characterManager.Character.AnimationController.IsExecuting;
                
                // A tooltip opens only if the character is not mid-animation, no tooltip is open,
                // the skill is not yet charged and no other menu sits above the HUD.
                if (!isCharacterExecuting && this.ingameCharacterTooltip == null && !Root.GetGlobalComponent<CharacterManager>().Character.Skill.HasEnoughSkillPoints() && Root.Instance.MenuStack.Top == this)
                {
                    ShowIngameSkillTooltip();
                }
            }
        }

        /// <summary>
        /// When a skill has fully played out, the buttons hidden by OnSkillTriggered come back and
        /// the active skill display fades in again. After the level has ended the displays stay
        /// hidden.
        /// </summary>
        private void OnSkillAnimationEnded()
        {
            if (!LevelFinished)
            {
                ResetButtons();
                if (UseOriginalSkillDisplay)
                {
                    skillDisplayOriginal.SetVisible(true);
                    skillDisplayOriginal.FadeIn();
                }
                else
                {
                    skillDisplay.SetVisible(true);
                    skillDisplay.FadeIn();
                }
            }
        }

        /// <summary>
        /// Restores the pause and booster buttons according to the current tutorial's flags; with
        /// no tutorial everything is shown.
        /// </summary>
        private void ResetButtons()
        {
            ITutorial tutorial = Root.Instance.TutorialManager.CurrentTutorial;
            this.btnPause.Visible = tutorial?.PauseEnabled ?? true;
            this.boosterButtons.ForEach(btn => btn.Visible = tutorial?.BoostersEnabled ?? true);
        }

        private void OnSkillTriggered()
        {
            // While a skill plays, every booster and the pause button are hidden so they cannot be
            // used mid-skill; OnSkillAnimationEnded brings them back through ResetButtons.
            this.boosterButtons.ForEach(btn => btn.Visible = false);
            this.btnPause.Visible = false;
        }

        /// <summary>
        /// Shows a centred "rearranging tiles" banner for a fail-safe shuffle. It fades in over 500
        /// ms, holds for 1000 ms, then shrinks to 0.1 scale in 200 ms, after which it is detached
        /// and disposed.
        /// </summary>
        public void ShowRearrangementAnnouncement()
        {
            TextRearrangement reminder = new TextRearrangement();
            reminder.Name = "textRearrangement";
            reminder.X = Stage.LocalViewportSize.X / 2;
            reminder.Y = Stage.LocalViewportSize.Y / 3;
            reminder.Label = Root.Instance.Localization.FormatString("UI.RearrangingTiles");
            reminder.Alpha = 0;
            this.AddChild(reminder);
            
            // The glow is inserted at index 0 so it draws behind the banner text.
            reminder.AddChildAt(FlashTools.ShowEffect("FX_Glow_Bg", reminder), 0);

            
            TweenSequence ts = new TweenSequence();
            ts.Chain(new Tween { Target = reminder, Duration = 500f, ToValues = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, Ease = Easing.Cubic.EaseIn });
            ts.Chain(new Tween {
                Target = reminder,
                Duration = 200f,
                Delay = 1000f,
                ToValues = new { Alpha = 0f, ScaleX = 0.1f, ScaleY = 0.1f },
                Ease = Easing.Cubic.EaseIn,
                OnComplete = sender =>{
                    reminder.Parent.RemoveChild(reminder);
                    reminder.Dispose();
                }
            });

            ts.Play(0);
        }
        
        private void ShowPowerupMergeHint(Tile powerup1, Tile powerup2)
        {
            if (LevelFinished)
                return;

            // FindComboData returns a tuple; only its first item, the combo, is used. If no combo
            // matches, the hint gets a null result icon.
            PowerupCombo powerupCombo = Root.GetGlobalComponent<PowerupCombinator>().FindComboData(powerup1, powerup2).Item1;
            IngameCharacterHint hint = new IngameCharacterHint(IsMergingTwoPowerups: true, powerup1.Tag, powerup2.Tag, powerupCombo?.Result);
            
            ShowIngameCharacterHint(hint);
        }

        /// <summary>
        /// Shows a chain hint only when Rewarding finds a reward for these tiles. The number shown
        /// is the reward's chain length, and the left icon is the first tile's tag.
        /// </summary>
        private void ShowTileHint(Tile[] hintTiles)
        {
            if (LevelFinished)
                return;

            ChainLengthReward reward = Root.GetGlobalComponent<Rewarding>().GetChainRewardForTiles(hintTiles);

            if (reward != null)
            {
                IngameCharacterHint hint = new IngameCharacterHint(
                    IsMergingTwoPowerups: false, 
                    TextOrIconRightId: (reward?.ChainLength ?? hintTiles.Length).ToString(), 
                    IconLeftId: hintTiles[0].Tag,
                    IconResultId: reward.Reward);
            
                ShowIngameCharacterHint(hint);
            }
        }

        /// <summary>
        /// Adds a hint bubble just above the skill display, horizontally aligned with the
        /// requirements background, and makes the character wave. Nothing is shown while the
        /// relevant skill button is visible; once the level has finished or the original display is
        /// in use, the original display's button is the one checked.
        /// </summary>
        private void ShowIngameCharacterHint(IngameCharacterHint ingameCharacterHint)
        {
            if ((LevelFinished || UseOriginalSkillDisplay) ? this.skillDisplayOriginal.btnSkill.Visible : this.skillDisplay.btnSkill.Visible)
            {
                return;
            }

            CharacterManager characterManager = Root.GetGlobalComponent<CharacterManager>();
            characterManager.Character.AnimationController.PlayWave();

            ingameCharacterHint.Y = (UseOriginalSkillDisplay ? this.skillDisplayOriginal.Y : this.skillDisplay.Y) - ingameCharacterHint.Height / 2f;
            ingameCharacterHint.X = bgRequirements.X;

            this.AddChild(ingameCharacterHint);
        }
        /// <summary>
        /// Opens the "skill not ready" tooltip near the skill display and closes it automatically
        /// after 4000 ms. The character waves before the visibility check, so it also waves when no
        /// tooltip ends up showing.
        /// </summary>
        private void ShowIngameSkillTooltip()
        {
            if (LevelFinished)
                return;

            CharacterManager characterManager = Root.GetGlobalComponent<CharacterManager>();
            characterManager.Character.AnimationController.PlayWave();

            // For the original display, only its skill button is checked; for the newer one, the
            // tooltip is also refused when the display itself is hidden.
            if (UseOriginalSkillDisplay ? this.skillDisplayOriginal.btnSkill.Visible : !this.skillDisplay.Visible || this.skillDisplay.btnSkill.Visible)
            {
                // It Doesn't make sense to show tooltip if Skill is ready or if skillDisplay is not visible.
                return;
            }

            ingameCharacterTooltip = new IngameSkillTooltip();

            if (UseOriginalSkillDisplay)
            {
                ingameCharacterTooltip.Y = this.skillDisplayOriginal.Y - ingameCharacterTooltip.Height / 2f;
                ingameCharacterTooltip.X = bgRequirements.X;
            }
            else 
            {
                // For the newer display, the tooltip is placed just below the skill-ready tooltip
                // of the button, offset by 15% of its own height, and its skill icon is hidden.
                ingameCharacterTooltip.Y = skillDisplay.btnSkill.skillReadyTooltip.GetBounds(this).Y + ingameCharacterTooltip.Height * 0.15f; //set Tooltip under button icon with vertical offset
                ingameCharacterTooltip.X = skillDisplay.X;
                ingameCharacterTooltip.GetChildByName("iconSkill").Visible = false;
            }
           
            this.AddChild(ingameCharacterTooltip);
            
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tap_dialog");
            // The tooltip is passed as the call's parameter, so the timer closes only the tooltip
            // it was started for; if that one was already closed and a new one opened, the new one
            // stays.
            Tween tween = Tween.DelayedCall(4000, param => {
                if (param == ingameCharacterTooltip)
                {
                    this.HideIngameSkillTooltip();
                }
            }, ingameCharacterTooltip);
        }
        /// <summary>
        /// Starts the hide animation, then disposes the control 1000 ms later. The field is cleared
        /// at once so a new tooltip may open in the meantime; the local copy keeps the old instance
        /// reachable for the delayed dispose.
        /// </summary>
        private void HideIngameSkillTooltip()
        {
            if (this.ingameCharacterTooltip != null)
            {
                this.ingameCharacterTooltip.Hide();

                Control tooltip = ingameCharacterTooltip;
                Tween.DelayedCall(1000, y => tooltip.Dispose());

                this.ingameCharacterTooltip = null;
            }
        }

        /// <summary>
        /// After a 1000 ms delay, scales the overlay to 1.4 and fades it out over 200 ms, then
        /// detaches it via RemoveOverlay. The object must be a DisplayObject with a parent by then.
        /// </summary>
        private void HideOverlay(object overlay)
        {
            TweenProperties trans = new TweenProperties(new { Scale = 1.4f, Alpha = 0f }) { OnComplete = RemoveOverlay, OnCompleteParam = overlay, Delay = 1000f };
            Tween.To(overlay, 200f, trans);
        }

        private void RemoveOverlay(object overlay)
        {
            DisplayObject overlayObject = overlay as DisplayObject;
            overlayObject.Parent.RemoveChild(overlayObject);
        }

        /// <summary>
        /// Lays out the HUD for the current viewport, wires the buttons and EventManager events,
        /// hides the HUD elements until the intro ends, and finally starts the level flow.
        /// OnRemovedFromStage undoes the subscriptions made here.
        /// </summary>
        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            FlashTools.CenterPivot(this.textSkip);
            this.levelCompletedPiggyGold.Visible = this.levelCompletedBonusGold.Visible = this.textSkip.Visible = false;

            // Left
            this.bgMoves.Anchor(HorizontalAnchor.CENTER, (-540f + this.textMovesTitle.Width / 2 + 16));
            // Offsets are measured from the horizontal centre of a 1080-unit-wide layout, so -540
            // + width / 2 + 16 leaves a 16-unit margin on the left. For a 200-wide title the
            // centre goes to -424 and its left edge to -524.
            this.textMovesTitle.Anchor(HorizontalAnchor.CENTER, (-540f + this.textMovesTitle.Width / 2 + 16));
            this.textMovesAmount.Anchor(HorizontalAnchor.CENTER, (-540f + this.textMovesTitle.Width / 2 + 16));

            this.btnPause.Anchor(HorizontalAnchor.CENTER, (-540f + this.btnPause.Width / 2 + 16));
            this.btnSoftTutorial.Anchor(HorizontalAnchor.CENTER, (-540f + this.btnPause.Width / 2 + 16)); 
            
            //Move soft tutorial space up when there's notch
            this.btnSoftTutorial.Y += Root.topNotchSize;

            easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            if(easyOnline != null)
            {
                // Sets the pause button's online indicator once from the current state, then
                // follows later changes through the subscription.
                this.btnPause.SetOnlineStatus(easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE);

                easyOnline.OnConnectionStatusChanged += IngameHUD_OnConnectionStatusChanged;
            }

            //Right
            this.btnHammer.Anchor(HorizontalAnchor.CENTER, (540f - this.btnHammer.Width / 2 - 16));
            // Each remaining booster is placed to the left of the previous one, so the row grows
            // leftward from the hammer in array order.
            this.btnSkillCharge.PositionRelativeTo(this.btnHammer, VerticalAnchor.NONE, 0f, false, HorizontalAnchor.LEFT, 0f, false);
            this.btnBoardRearrange.PositionRelativeTo(this.btnSkillCharge, VerticalAnchor.NONE, 0f, false, HorizontalAnchor.LEFT, 0f, false);
            this.btnRowClearer.PositionRelativeTo(this.btnBoardRearrange, VerticalAnchor.NONE, 0f, false, HorizontalAnchor.LEFT, 0f, false);
            this.btnColumnClearer.PositionRelativeTo(this.btnRowClearer, VerticalAnchor.NONE, 0f, false, HorizontalAnchor.LEFT, 0f, false);

            // The pivot at the left middle makes the bar grow to the right from its X, which
            // starts at the pause button.
            this.questProgress.Pivot = new Vector2(0, this.questProgress.Height / 2);
            this.questProgress.X = this.btnPause.X;
            this.questProgress.Visible = false;

            this.boosterButtons.ForEach(btn => btn.AnchorReference = AnchorReference.LayoutBound);
            // Every booster is anchored 16 units above the bottom of the layout bounds, and the
            // pause button and quest bar then copy the hammer's Y so the bottom row lines up.
            this.boosterButtons.ForEach(btn => btn.Anchor(VerticalAnchor.BOTTOM, 16));
            this.btnPause.AnchorReference = AnchorReference.LayoutBound;
            this.btnPause.Y = this.questProgress.Y = this.btnHammer.Y;
            
            //Top
            this.bgRequirements.Anchor(VerticalAnchor.TOP, 18.4f);
            this.bgRequirements.Anchor(HorizontalAnchor.CENTER, 276);

            this.bgMoves.Anchor(VerticalAnchor.TOP, 16);
            // Centres the amount vertically inside bgMoves, which starts 16 units from the top,
            // then lifts it 2 units.
            this.textMovesAmount.Anchor(VerticalAnchor.TOP, (16 + (this.bgMoves.Height - this.textMovesAmount.Height) / 2f - 2));
            this.textMovesTitle.Anchor(VerticalAnchor.TOP, (this.bgMoves.Height + this.textMovesAmount.Height) / 2f);
            
            this.textSkip.X = (Stage.LocalViewport.Width - this.textSkip.Width) / 2;
            // The skip text is centred horizontally and sits just above the quest progress bar.
            this.textSkip.Y = this.questProgress.GetBounds(this).Top - this.textSkip.Height;

            this.textSkip.AntiSpillType = AntiSpillType.Horizontal;
            // The bar starts collapsed at 0.1 scale; ShowQuestProgress tweens it to full size.
            this.questProgress.ScaleY = this.questProgress.ScaleX = 0.1f;

            // The bottom mask starts invisible at the bottom edge across the full width. The
            // pre-level booster sequence and the quest bar fade it in; HideQuestProgress fades it
            // out.
            this.bottomMask.Y = Root.Instance.LocalViewport.Height;
            this.bottomMask.Width = Root.Instance.LocalViewport.Width;
            this.bottomMask.Alpha = 0f;
            this.bottomMask.MouseChildren = this.bottomMask.MouseEnabled = false;

            InputManager.WCPInteraction inputType = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
            // Android sessions driven by mouse or keyboard get the "UI.CTS" prompt; every other
            // input type gets "UI.TapToSkip".
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android && (inputType == InputManager.WCPInteraction.Mouse_Keyboard || inputType == InputManager.WCPInteraction.Keyboard))
            {
                this.textSkip.HtmlText = Root.Instance.Localization.FormatString("UI.CTS");
            }
            else
            {
                this.textSkip.HtmlText = Root.Instance.Localization.FormatString("UI.TapToSkip");
            }

            this.AddChildAt(this.labelLayer, 0);

            this.movesReminderCover.Alpha = 0f;

            this.textMovesTitle.LabelID = "UI.Moves";
            // The amount stays empty until LevelStarted calls OnMoved, which fills in the real
            // remaining moves.
            this.textMovesAmount.Label = string.Empty;

            this.btnPause.TouchTap += BtnPause_TouchTap;
            this.btnHammer.TouchTap += BtnHammer_TouchTap;
            this.btnSkillCharge.TouchTap += BtnSkillCharge_TouchTap;
            this.btnColumnClearer.TouchTap += BtnColumnClearer_TouchTap;
            this.btnRowClearer.TouchTap += BtnRowClearer_TouchTap;
            this.btnBoardRearrange.TouchTap += BtnBoardRearrange_TouchTap;

            // Each button receives its booster type, its current lock state and the level that
            // unlocks it, which OnBoosterTapped later shows to the player.
            this.btnHammer.Init(BoosterType.BoosterHammer, Hammer.IsBoosterLocked, Hammer.UnlockLevel);
            this.btnSkillCharge.Init(BoosterType.BoosterSkillCharge, SkillChargeBooster.IsBoosterLocked, SkillChargeBooster.UnlockLevel);
            this.btnColumnClearer.Init(BoosterType.BoosterColumnClearer, ColumnClearerBooster.IsBoosterLocked, ColumnClearerBooster.UnlockLevel);
            this.btnRowClearer.Init(BoosterType.BoosterRowClearer, RowClearerBooster.IsBoosterLocked, RowClearerBooster.UnlockLevel);
            this.btnBoardRearrange.Init(BoosterType.BoosterRearrange, BoardRearrangeBooster.IsBoosterLocked, BoardRearrangeBooster.UnlockLevel);

            this.boosterButtons.ForEach(btn => btn.Show());

            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            // These subscriptions are removed again in OnRemovedFromStage.
            eventManager.OnLevelTransitionFinished += SetVisualSoftTutorialVisibility;
            eventManager.OnSetBoostersVisible += OnSetBoostersVisible;
            eventManager.OnBeforePrelevelBoosterSequenceStarted += OnBeforePrelevelBoosterSequenceStarted;
            eventManager.OnAllBoosterPlacementFinished += SetPauseButtonVisible;
            eventManager.OnAllBoosterPlacementFinished += ShowQuestProgress;
            eventManager.OnPauseEnabledChanged += SetPauseButtonVisible;
            
            this.inventory = Root.GetGlobalComponent<Inventory>();
            this.hammerBooster = Root.GetGlobalComponent<Hammer>();
            this.skillChargeBooster = Root.GetGlobalComponent<SkillChargeBooster>();
            this.boardRearrangeBooster = Root.GetGlobalComponent<BoardRearrangeBooster>();
            this.rowClearerBooster = Root.GetGlobalComponent<RowClearerBooster>();
            this.columnClearerBooster = Root.GetGlobalComponent<ColumnClearerBooster>();
            this.characterNode = Root.GetGlobalComponent<CharacterManager>().FindTargetNode();

            // Inventory changes are listened to only when at least one booster component exists,
            // and only the boosters present get their counters refreshed now.
            if (this.hammerBooster != null || this.skillChargeBooster != null || this.boardRearrangeBooster != null || this.rowClearerBooster != null || this.columnClearerBooster != null)
            {
                eventManager.OnItemRemoved += OnItemRemovedFromInventory;
                eventManager.OnItemAdded += OnItemAddedToInventory;

                if (this.hammerBooster != null)
                {
                    RefreshHammerCounter();
                }

                if (this.skillChargeBooster != null)
                {
                    RefreshSkillChargeCounter();
                }

                if (this.boardRearrangeBooster != null)
                {
                    RefreshBoardRearrangeCounter();
                }

                if (this.rowClearerBooster != null)
                {
                    RefreshRowClearerCounter();
                }

                if (this.columnClearerBooster != null)
                {
                    RefreshColumnClearerCounter();
                }
            }

            // Runs after the buttons are anchored, so the slots receive final button positions.
            PositionPrelevelBoosterSlots();

            // Everything starts hidden; the requirements intro or AnimShowHUDElements reveals it.
            ShowHideHUDElements(false);
            
            // Subscribed before the flow starts, so LevelStarted runs even when the event is
            // raised synchronously in the else branch below.
            eventManager.OnLevelStarted += LevelStarted;

            CharacterManager cm = Root.GetGlobalComponent<CharacterManager>();
            cm.OnCharacterLoaded += CharacterLoaded;
            // When character selection is allowed, the LevelIntro screen is pushed with the retry
            // flag and booster reminder data. Otherwise the level starts immediately.
            if(IsCharacterSelectorEnabled())
            {
                Root.Instance.MenuStack.Push(new LevelIntro(Root.Instance.GameLogic.Retrying, Root.Instance.GameLogic.BoosterReminderEventArgs));
            }
            else
            {
                eventManager.OnLevelStarted?.Invoke();
            }

            // Disposed and cleared in OnRemovedFromStage.
            EncouragementHandler = new EncouragementHandler(Root.Instance.GameLogic, eventManager);

            SetRedirections();
        }

        /// <summary>Uses the <see cref="BoosterGenerator.PreLevelBoosterSlots"/> to position the booster buttons during the tutorial.</summary>
        private void PositionPrelevelBoosterSlots()
        {
            // Slot i takes the world position of the button at index Count - 1 - i. With five
            // buttons, slot 0 gets the column clearer and slot 4 the hammer.
            List<GameObject> slots = Root.GetGlobalComponent<BoosterGenerator>().PreLevelBoosterSlots;
            for (int i = 0; i < slots.Count; i++)
            {
                //Order of the slots are inversed: first is = last button
                ButtonActivateBooster button = this.boosterButtons[this.boosterButtons.Count() - 1 - i];

                // The button's local origin converted to world space is where the slot is placed.
                Vector3 buttonWorldPos = button.LocalToWorld(Vector2.Zero);

                GameObject slot = slots[i];
                slot.WorldPosition = buttonWorldPos;
            }
        }

        private void SetRedirections()
        {
            // Action-phase redirections complete with no extra work, buy-booster redirections go
            // to HandleBuyBoosterRedirection, and any other redirection is treated as blocking.
            RedirectionHandler.SetComplete(delegate (ActionPhaseRedirection r) { });
            RedirectionHandler.SetComplete<BuyBooster.BuyBoosterRedirection>(HandleBuyBoosterRedirection);
            RedirectionHandler.SetUnhandled(UnhandledRedirection.Blocking);
        }

        /// <summary>
        /// Marker type used only to register the empty completion handler in SetRedirections.
        /// </summary>
        public class ActionPhaseRedirection : Redirection { }

        /// <summary>
        /// Only skill charge and rearrange react to a completed purchase. Because of the
        /// &amp;&amp;, Activate is called only for the matching type, and the helper screen is
        /// pushed only if activation succeeds.
        /// </summary>
        private void HandleBuyBoosterRedirection(BuyBooster.BuyBoosterRedirection obj)
        {
            if (obj.type == BoosterType.BoosterSkillCharge && skillChargeBooster.Activate())
            {
                Root.Instance.MenuStack.Push(new SkillChargeHelper());
            }
            else if (obj.type == BoosterType.BoosterRearrange && boardRearrangeBooster.Activate())
            {
                Root.Instance.MenuStack.Push(new BoardRearrangeHelper());
            }
        }

        private void IngameHUD_OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus status)
        {
            // The indicator shows online only for the ONLINE status; every other status counts as
            // offline.
            this.btnPause.SetOnlineStatus(status == EasyOnlineComponent.EConnectionStatus.ONLINE);
        }

        /// <summary>
        /// Reapplies the viewport-dependent anchors after a resize, using the same offsets as
        /// OnAddedToStage. It also resets the skill display and moves an open tooltip back next to
        /// it.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            //Left
            this.bgMoves.Anchor(HorizontalAnchor.CENTER, (-540f + this.textMovesTitle.Width / 2 + 16));
            this.textMovesTitle.Anchor(HorizontalAnchor.CENTER, (-540f + this.textMovesTitle.Width / 2 + 16));
            this.textMovesAmount.Anchor(HorizontalAnchor.CENTER, (-540f + this.textMovesTitle.Width / 2 + 16));
            this.btnPause.Anchor(HorizontalAnchor.CENTER, (-540f + this.btnPause.Width / 2 + 16));

            //Right
            this.btnHammer.Anchor(HorizontalAnchor.CENTER, (540f - this.btnHammer.Width / 2 - 16));

            this.btnHammer.AnchorReference = AnchorReference.LayoutBound;
            this.btnPause.AnchorReference = AnchorReference.LayoutBound;
            this.btnHammer.Anchor(VerticalAnchor.BOTTOM, 16);
            
            this.btnPause.Y = this.btnHammer.Y;
            //Top
            this.bgRequirements.Anchor(VerticalAnchor.TOP, 16);
            this.bgRequirements.Anchor(HorizontalAnchor.CENTER, 276);

            this.bgMoves.Anchor(VerticalAnchor.TOP, 16);
            this.textMovesAmount.Anchor(VerticalAnchor.TOP, (16 + (this.bgMoves.Height - this.textMovesAmount.Height) / 2f - 2));
            this.textMovesTitle.Anchor(VerticalAnchor.TOP, (this.bgMoves.Height + this.textMovesAmount.Height) / 2f);
            
            this.skillDisplay.ResetPosition();

            if (this.ingameCharacterTooltip != null)
            {
                // The tooltip is repositioned from skillDisplay even when the original display is
                // the active one.
                this.ingameCharacterTooltip.Y = this.skillDisplay.Y - this.ingameCharacterTooltip.Height / 2f;
                this.ingameCharacterTooltip.X = bgRequirements.X;
            }
        }

        /// <summary>
        /// The checks run in order: a tutorial that forces a character always disables selection,
        /// then the global override enables it, then a MainMenu on the stack enables it; otherwise
        /// selection is off.
        /// </summary>
        private bool IsCharacterSelectorEnabled()
        {
            ITutorial currentTutorial = Root.Instance.TutorialManager.CurrentTutorial;
            CharacterManager characterManager = Root.GetGlobalComponent<CharacterManager>();
            MainMenu mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
            if (currentTutorial != null && currentTutorial.ForcedCharacter != null)
            { // The first tutorial level depends on forced Merlin, so don't let the player select a character
                return false;
            } 
            else if(CharacterManager.AlwaysEnableCharacterSelector)
            {
                return true;
            }
            else if (mainMenu != null)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// Runs once per level start: it removes its own subscription, builds the requirement
        /// icons, fills the moves counter and starts listening for moves, shuffles and collection
        /// animations. Subscribing to OnLevelEnding last means HandleLevelEnd only runs for a level
        /// that has started.
        /// </summary>
        private void LevelStarted()
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnLevelStarted -= LevelStarted;

            // Tutorials that hide requirements get static icons without the fly-in animation; with
            // no tutorial the animated path is used.
            bool showLevelRequirements = Root.Instance.TutorialManager.CurrentTutorial?.ShowLevelRequirements ?? true;
            if (showLevelRequirements)
            {
                this.SetRequirements();
            }
            else
            {
                this.SetTutorialRequirements();
            }

            this.OnMoved();
            // Level-end bombing targets the moves amount, so AnimateObjectiveTarget bounces the
            // counter for that tag.
            this.ObjectiveTargets["LevelEndBombing"] = this.textMovesAmount;

            eventManager.OnMoved += OnMoved;
            eventManager.OnMoveCounterChanged += RefreshMoveIndicator;
            eventManager.OnFailSafeShuffleStarted += ShowRearrangementAnnouncement;

            this.SuspendLayout();

            this.movesReminderCover.MouseEnabled = this.movesReminderCover.MouseChildren = false;
            this.movesReminderCover.Width = Stage.LocalViewport.Width;
            // The reminder cover is stretched over the whole viewport and passes input through, so
            // flashing it never blocks the board.
            this.movesReminderCover.Height = Stage.LocalViewport.Height;

            eventManager.OnTileCollectionAnimationComplete += AnimateObjectiveTarget;
            
            Game.Scripts.GameLogic gameLogic = Root.Instance.GameLogic;
            gameLogic.OnLevelEnding += HandleLevelEnd;
        }

        private bool IsTutorialWithMerlin(Character character)
        {
            // True only for the character id "C_Merlin"; CharacterLoaded uses it to skip skill
            // display setup.
            return character.Data.Id.Equals("C_Merlin");
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself, sets up the skill display and tap tooltip
        /// unless the loaded character fails the IsTutorialWithMerlin check, decides whether the
        /// character quest is active, and starts the gameplay music for the character's IP.
        /// </summary>
        private void CharacterLoaded(Character character)
        {
            CharacterManager cm = Root.GetGlobalComponent<CharacterManager>();
            cm.OnCharacterLoaded -= CharacterLoaded;

            if(cm.Character != null && !IsTutorialWithMerlin(character))
            {
                InitSkillDisplay(cm.Character);
                InitSkillTooltipOnTap(character);
            }

            // A quest that is already fulfilled counts as inactive, so ShowQuestProgress leaves
            // the bar hidden.
            this.isCharacterQuestActive = this.questProgress.InitWithCurrentCharacter();
            if (this.questProgress.GetQuest()?.Fulfilled ?? false)
            {
                this.isCharacterQuestActive = false;
            }

            string ipID = character.Data.IPId;
            // That character id uses the fixed "Merlin" audio state instead of its data IPId.
            if(character.Data.Id == "C_Merlin")
                ipID = "Merlin";

            Root.Instance.AudioGlobalActor?.SetState("characters",ipID);
            Root.Instance.AudioGlobalActor?.StartAction("m_gameplay");
            Root.Instance.AudioGlobalActor?.StartAction("sfx_amb_gameplay");
        }

        /// <summary>
        /// Stores the sequence so skip handling can reach it, hides the bottom buttons and quest
        /// bar, and subscribes to gold events only for features that apply. The state handler
        /// builds the Success presentation and, on Finished, clears LevelFinished and restores the
        /// skill display, the booster and pause alpha, and UI input.
        /// </summary>
        private void HandleLevelEnd(LevelEndSequence sequence)
        {
            this.levelEndSequence = sequence;

            this.HideBottomUI();
            this.questProgress.Visible = false;

            // Base and move-reward gold are presented only when gold is enabled.
            if (Root.GetGlobalComponent<Features>().IsGoldEnabled)
            {
                sequence.OnBaseGoldEarned += Sequence_OnBaseGoldEarned;
                sequence.OnMoveRewardGoldEarned += Sequence_OnMoveRewardGoldEarned;
            }
            
            var piggyBankManager = Root.GetGlobalComponent<Game.Components.PiggyBank.PiggyBankManager>();
            // Piggy gold is presented only while the piggy bank event runs and the bank still has
            // room.
            if (piggyBankManager.IsEventEnabled && !piggyBankManager.IsPiggyBankFull)
            {
                sequence.OnPiggyGoldEarned += Sequence_OnPiggyGoldEarned;
            }

            sequence.OnStateChanged += (object sender, LevelEndStateChangedEventArgs args) =>
            {
                if (args.State == LevelEndState.Success)
                {
                    // The list must exist before HandleSuccess and the gold handlers add tweens to
                    // it.
                    levelEndTweens = new List<Ixtarex.Engine.UI.Animation.Tween>();
                    this.btnSoftTutorial.Visible = false;
                    this.HandleSuccess(sequence);
                }
                else if (args.State == LevelEndState.Finished)
                {
                    LevelFinished = false;
                    if (UseOriginalSkillDisplay)
                    {
                        skillDisplayOriginal.SetVisible(true);
                    }
                    else
                    {
                        skillDisplay.SetVisible(true);
                    }

                    this.boosterButtons.ForEach(btn => btn.Alpha = 1f);

                    this.btnPause.Alpha = 1f;

                    FlashTools.DisableUiInput(false);
                }
            };

            // Both skill displays are hidden at level end whichever one was active; the Finished
            // state shows the active one again.
            LevelFinished = true;
            skillDisplay.SetVisible(false);
            skillDisplayOriginal.SetVisible(false);
        }

        /// <summary>
        /// One-shot skip handler, attached only after the character returns from the centre during
        /// a skippable sequence. It marks the sequence skipped, nudges the skip text down 4 units
        /// while fading it, detaches itself, skips encouragement and the sequence, and kills every
        /// recorded level-end tween.
        /// </summary>
        private void IngameHUD_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            this.levelEndSequenceSkipped = true;
            
            this.textSkip.Y += 4;
            Tween.To(this.textSkip, 250, new { Alpha = 0f, ScaleX = 0.9f, ScaleY = 0.9f });
            
            this.TouchBegin -= IngameHUD_TouchBegin;
            this.EncouragementHandler?.Skip();

            levelEndSequence.Skip();

           foreach(Ixtarex.Engine.UI.Animation.Tween tween in levelEndTweens)
           {
               tween.Kill(true);
           }
        }

        private void Sequence_OnMoveRewardGoldEarned(object sender, Game.Scripts.Events.CurrencyChangedEventArgs e)
        {
            // Adds each move reward to the running total, so the label counts up from the base
            // amount.
            levelCompletedBonusGoldCurrentAmount += e.Amount;
            levelCompletedBonusGold.Label = Root.Instance.Localization.FormatMoney(levelCompletedBonusGoldCurrentAmount);
        }

        /// <summary>
        /// Base gold plus all move rewards presented so far.
        /// </summary>
        public int GetRewardGoldEarned()
        {
            return levelCompletedBonusGoldCurrentAmount;
        }

        /// <summary>
        /// Shows the base gold panel at the viewport centre, then sends it down to about two thirds
        /// of the space below the centre. With a 1920 viewport and no notch, toY is 960 + 960 *
        /// 0.66 = 1593.6. After a skip it jumps there with its background hidden; otherwise the
        /// move's completion becomes the PresentationTask.
        /// </summary>
        private void Sequence_OnBaseGoldEarned(object sender, GoldPresentedEventArgs e)
        {
            this.levelCompletedBonusGold.X = Root.Instance.LocalViewport.Width / 2f;
            this.levelCompletedBonusGold.Y = Root.Instance.LocalViewport.Height / 2f;
            this.levelCompletedBonusGold.Visible = true;
            
            levelCompletedBonusGoldCurrentAmount = e.Amount;
            levelCompletedBonusGold.Label = Root.Instance.Localization.FormatMoney(e.Amount);

            float toY = Root.Instance.LocalViewport.Height / 2f + (Stage.LocalViewport.Height - UserInterface.Root.bottomNotchSize - Root.Instance.LocalViewport.Height / 2f) * 0.66f;
            // After a skip there is no animation, and PresentationTask is left unset.
            if (levelEndSequenceSkipped)
            {
                this.levelCompletedBonusGold.Y =  toY;
                this.levelCompletedBonusGold.bg.Alpha = 0;
            }
            else
            {
                this.levelCompletedBonusGold.Alpha = 0;
                // Fades in over 250 ms while bouncing from 0.3 to full scale over 350 ms.
                levelEndTweens.Add(Tween.To(this.levelCompletedBonusGold, 250f, new { Alpha = 1f })); // Fade in
                levelEndTweens.Add(Tween.FromTo(
                    this.levelCompletedBonusGold,
                    350f,
                    new TweenProperties(null, 0f, Easing.Bounce.EaseOut),
                    new { ScaleX = 0.3f, ScaleY = 0.3f },
                    new { ScaleX = 1f, ScaleY = 1f }
                ));

                // Waits 1500 ms, then eases down to toY over 350 ms.
                Ixtarex.Engine.UI.Animation.Tween moveAndMoveToCenter = Tween.To(
                    this.levelCompletedBonusGold,
                    350f,
                    new TweenProperties(new { Y = toY }, 1500f, Easing.Quartic.EaseOut)
                );
                levelEndTweens.Add(moveAndMoveToCenter);
                // The task completes when the move ends, so the sequence can wait for the panel to
                // settle.
                Task task = moveAndMoveToCenter.WhenComplete();
                e.PresentationTask = task;
            }
        }

        /// <summary>
        /// Slides the piggy gold panel in from the left, counts its label down to zero, slides it
        /// out again, and hands the slide-out completion to the sequence as PresentationTask. After
        /// a skip nothing is shown.
        /// </summary>
        private void Sequence_OnPiggyGoldEarned(object sender, GoldPresentedEventArgs e)
        {
            if(!levelEndSequenceSkipped)
            {
                this.levelCompletedPiggyGold.GotoAndStop(0);
                // Starts just off the left edge; X = -width keeps the whole panel out of view.
                this.levelCompletedPiggyGold.X = - this.levelCompletedPiggyGold.Width;
                this.levelCompletedPiggyGold.Y = Root.Instance.LocalViewport.Height / 2f;
                this.levelCompletedPiggyGold.Visible = true;
                this.levelCompletedPiggyGold.ShowRender();
                FlashTools.CenterPivot(levelCompletedPiggyGold.tf);
                
                levelCompletedPiggyGoldCurrentAmount = e.Amount;
                levelCompletedPiggyGold.Label = Root.Instance.Localization.FormatMoney(e.Amount);
                
                float toY = Root.Instance.LocalViewport.Height / 2f + (Stage.LocalViewport.Height - UserInterface.Root.bottomNotchSize - Root.Instance.LocalViewport.Height / 2f) * 0.66f;
                // After 800 ms the amount text pulses to 1.2 scale and back over 300 ms each way.
                levelEndTweens.Add(Tween.To(levelCompletedPiggyGold.tf, 300f, new TweenProperties(new { ScaleX = 1.2f, ScaleY = 1.2f }, 800f, Easing.Quartic.EaseOut) { Yoyo = true }));
                // After 1100 ms a 1000 ms tween drives the countdown; its update callback lowers
                // the amount and refreshes the label.
                levelEndTweens.Add(
                    Tween.To(
                        this.levelCompletedPiggyGold.tf, 
                        1000f, 
                        new TweenProperties(new { Opacity = 1f }, 1100f) 
                        { 
                            OnStart = _ => {levelCompletedPiggyGold.StartAnimation();}, 
                            OnUpdateParam =  GameMath.Max(1f, e.Amount / 20f), // Calculated for targeting 20 frames update.
                            OnUpdate = param => 
                            {
                                // The step is max(1, amount / 20): 200 gold drops by 10 per
                                // update, while 10 gold drops by the minimum of 1.
                                float amount = (float) param;
                                levelCompletedPiggyGoldCurrentAmount -= amount;
                                // Rounded for display and clamped at zero, since the last step can
                                // overshoot.
                                levelCompletedPiggyGold.Label = Root.Instance.Localization.FormatMoney(GameMath.RoundInt(GameMath.Max(0, levelCompletedPiggyGoldCurrentAmount)));
                            },
                            OnComplete = _  => {levelCompletedPiggyGold.Label = string.Empty;}
                        }
                    )
                );

                // At 2100 ms both background halves and the icon shift left by the panel width
                // over 250 ms.
                levelEndTweens.Add(Tween.To(levelCompletedPiggyGold.bgLeft, 250f, new TweenProperties(new { X = levelCompletedPiggyGold.bgLeft.X - levelCompletedPiggyGold.Width }, 2100f)
                ));
                levelEndTweens.Add(Tween.To(levelCompletedPiggyGold.bgRight, 250f, new TweenProperties(new { X = levelCompletedPiggyGold.bgRight.X - levelCompletedPiggyGold.Width }, 2100f)
                ));
                levelEndTweens.Add(Tween.To(levelCompletedPiggyGold.iconSC, 250f, new TweenProperties(new { X = levelCompletedPiggyGold.iconSC.X - levelCompletedPiggyGold.Width }, 2100f)
                ));
                
                // Slides from the centre back off the left edge over 1000 ms after a 3000 ms
                // delay, then hides the panel.
                Ixtarex.Engine.UI.Animation.Tween move = Tween.To(
                    this.levelCompletedPiggyGold,
                    1000f,
                    new TweenProperties(new { X = - this.levelCompletedPiggyGold.Width }, 3000f) 
                    { 
                        FromValues = new { X = Root.Instance.LocalViewport.Width / 2f },
                        OnComplete = _ => {levelCompletedPiggyGold.Visible = false;}
                    }
                );
                levelEndTweens.Add(move);
                
                // Slides in from off-screen to the centre over 350 ms with no delay.
                levelEndTweens.Add(Tween.To(
                    this.levelCompletedPiggyGold, 
                    350f, 
                    new TweenProperties(new { X = Root.Instance.LocalViewport.Width / 2f }, 0f, Easing.Cubic.EaseOut) 
                    {
                        FromValues = new { X = - this.levelCompletedPiggyGold.Width }
                    }
                    
                ));
                Task task = move.WhenComplete();
                e.PresentationTask = task;
            }
        }

        /// <summary>
        /// Starts the success presentation: listens for the end of level-end bombing, stretches the
        /// radial background into bgHolder, loads the win particles after the sequence's delay,
        /// fades the background to 0.66 alpha from the centre, and hides it again when the
        /// character leaves the centre.
        /// </summary>
        private void HandleSuccess(LevelEndSequence sequence)
        {
            sequence.OnLevelEndBombingOver += LevelEndBombingOver;

            // Add bg fx
            this.bgHolder.Y = this.fxHolder.Y = Root.Instance.LocalViewport.Height / 2f;

            GameObject bgEffect = FlashTools.LoadTemplate(this.bgHolder, "Templates/BGRadial/BgAquisition.tx", null, true, 0f, 0f, FlashTools.DisplayAlign.STRETCH, true, true, false);

            LoadLevelEndEffectsWithDelay(sequence.WinBgDelay);
            
            // Make it appear from the center
            this.bgHolder.X = Root.Instance.LocalViewport.Width / 2f;
            this.bgHolder.Alpha = 0;
            levelEndTweens.Add(Tween.To(this.bgHolder, 500, new { Alpha = 0.66f }));

            sequence.OnCharacterMovesFromCenter += HideBgEffects;
        }

        private async void LoadLevelEndEffectsWithDelay(Ixtarex.Engine.Time delay)
        {
            // This method is async void, so HandleSuccess carries on at once; the check below
            // guards the delayed load.
            await Task.Delay((int)delay.Milliseconds);
            // Loads the effect only if the HUD is still on stage after the delay.
            if (Stage != null)
            {
                GameObject bgWinEffect = FlashTools.LoadTemplate(this.fxHolder, "Templates/UIParticles/WinBg.tx", null, true, 0f, 0f, FlashTools.DisplayAlign.STRETCH, true, false, false);
                // Switches the particle animation to its idle clip.
                bgWinEffect.GetComponent<EmbeddedAnimatorComponent>().CurrentClipName = "level_finished_idle";

                // Copies the background's X so the particles line up with it.
                this.fxHolder.X = this.bgHolder.X;
            }
        }
        /// <summary>
        /// Fades both holders out over 250 ms, then waits for the character to come back before
        /// offering the skip.
        /// </summary>
        private void HideBgEffects(object sender, EventArgs e)
        {
            float duration = 250f;
            levelEndTweens.Add(Tween.To(this.bgHolder, duration, new { Alpha = 0f }));
            levelEndTweens.Add(Tween.To(this.fxHolder, duration, new { Alpha = 0f }));
            levelEndSequence.OnCharacterMovedBackFromCenter += LevelEndSequence_OnCharacterMovedBackFromCenter;
        }

        private void LevelEndSequence_OnCharacterMovedBackFromCenter(object sender, EventArgs e)
        {
            // Skip text and the skip handler appear only when the sequence allows skipping.
            if (levelEndSequence.IsSkippable)
            {
                this.textSkip.Visible = true;
                this.TouchBegin += IngameHUD_TouchBegin; // Show "skip" text and handle ts click
            }
        }

        /// <summary>
        /// Once bombing ends, requirements and moves fade out; level-finished handling is
        /// subscribed from this point on.
        /// </summary>
        private void LevelEndBombingOver(object sender, EventArgs args)
        {
            this.HideRequirements();
            this.HideMovesCounter();

            EventManager eventManager = Root.GetGlobalComponent<EventManager>();

            eventManager.OnLevelFinished += OnLevelFinished;
        }
        /// <summary>
        /// After 200 ms the bonus gold background fades over 250 ms, and the skip prompt is hidden.
        /// </summary>
        private void OnLevelFinished(object sender, LevelFinishedEventArgs args)
        {
            levelEndTweens.Add(Tween.To(this.levelCompletedBonusGold.bg, 250f, new TweenProperties(new { Alpha = 0f }, 200f)));
            this.textSkip.Visible = false;
        }

        /// <summary>
        /// Bounces the HUD target for a collected tile tag. Requirement icons bounce only their
        /// icon, and only while their condition is not yet fulfilled; other targets, such as the
        /// moves amount, bounce whole. Tags without a target are ignored.
        /// </summary>
        private void AnimateObjectiveTarget(string tag)
        {
            MovieClip target;
            if (this.ObjectiveTargets.TryGetValue(tag, out target))
            {
                if (target is IngameHUDRequirement req)
                {
                    if (!req.IsFulfilled)
                    {
                        FlashTools.AnimateBounce(req.icon, 250f, kRequirementsScale, 1.4f);
                    }
                }
                else
                {
                    FlashTools.AnimateBounce(target, 250f, kRequirementsScale, 1.4f);
                }
            }
        }

        public override void OnAddedToStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnAddedToStack(actionArgs);
            // The intro has done its job once the HUD is on the stack, so it is removed.
            Root.Instance.MenuStack.Remove(typeof(LevelIntro));
        }

        /// <summary>
        /// Mirrors OnAddedToStage and LevelStarted: it detaches the touch, EventManager, game
        /// logic, connection, character and button handlers, and disposes the requirement icons.
        /// Game logic may already be gone at this point, hence its null check.
        /// </summary>
        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            this.TouchBegin -= this.IngameHUD_TouchBegin;
            this.TouchTap -= this.IngameHUD_TouchTap;
            this.EncouragementHandler?.Dispose();
            this.EncouragementHandler = null;
    
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();

            eventManager.OnLevelStarted -= LevelStarted;
            eventManager.OnTileCollectionAnimationComplete -= AnimateObjectiveTarget;
            Game.Scripts.GameLogic gameLogic = Root.Instance.GameLogic;
            if(gameLogic != null)
            {
                gameLogic.OnLevelEnding -= HandleLevelEnd;
            }
            eventManager.OnLevelFinished -= OnLevelFinished;
            eventManager.OnLevelTransitionFinished -= SetVisualSoftTutorialVisibility;
            eventManager.OnBeforePrelevelBoosterSequenceStarted -= OnBeforePrelevelBoosterSequenceStarted;
            eventManager.OnAllBoosterPlacementFinished -= SetPauseButtonVisible;
            eventManager.OnSetBoostersVisible -= OnSetBoostersVisible;
            eventManager.OnAllBoosterPlacementFinished -= ShowQuestProgress;
            eventManager.OnPauseEnabledChanged -= SetPauseButtonVisible;

            if (easyOnline != null)
            {
                easyOnline.OnConnectionStatusChanged -= IngameHUD_OnConnectionStatusChanged;
            }

            CharacterManager cm = Root.GetGlobalComponent<CharacterManager>();
            cm.OnCharacterLoaded -= CharacterLoaded;

            // Each icon is detached from its parent before disposal; the list is then emptied so
            // nothing refers to disposed icons.
            foreach (var req in requirementIcons)
            {
                req.Parent?.RemoveChild(req);
                req.Dispose();
            }
            this.requirementIcons.Clear();
            
            if(this.btnPause != null)
            {
                this.btnPause.TouchTap -= BtnPause_TouchTap;
            }

            if(this.btnHammer != null)
            {
                this.btnHammer.TouchTap -= BtnHammer_TouchTap;
            }

            if(this.btnSkillCharge != null)
            {
                this.btnSkillCharge.TouchTap -= BtnSkillCharge_TouchTap;
            }

            if(this.btnColumnClearer != null)
            {
                this.btnColumnClearer.TouchTap -= BtnColumnClearer_TouchTap;
            }

            if(this.btnRowClearer != null)
            {
                this.btnRowClearer.TouchTap -= BtnRowClearer_TouchTap;
            }

            if(this.btnBoardRearrange != null)
            {
                this.btnBoardRearrange.TouchTap -= BtnBoardRearrange_TouchTap;
            }

            // The soft tutorial handler is detached only if one was created by ShowSoftTutorial.
            if (OnSoftTutorialButtonTap != null)
            {
                this.btnSoftTutorial.TouchTap -= OnSoftTutorialButtonTap;
            }
        }

        private void OnBeforePrelevelBoosterSequenceStarted(int obj)
        {
            // Fades the bottom mask in over 500 ms before the pre-level boosters are placed; the
            // event's int argument is not used.
            TweenFactory.To(bottomMask, 500f, new { Alpha = 1f });
        }

        #region Logic

        /// <summary>
        /// Shows at most one hint bubble per MinimumTimeBetweenHintBubbles. A chain made only of
        /// balls, or a single powerup, gets a tile hint; exactly two powerups get a merge hint; any
        /// other mix shows nothing but still restarts the timer. An empty array neither shows a
        /// hint nor restarts it.
        /// </summary>
        private void HintShown(Tile[] hintTiles)
        {
            if (lastHintShown == null || Stage.World.TotalTime > lastHintShown + Root.GetGlobalComponent<GameSettings>().MinimumTimeBetweenHintBubbles)
            {
                if (hintTiles.Length > 0)
                {
                    if (hintTiles.All(tile => tile.IsBall))
                    {
                        ShowTileHint(hintTiles);
                    }
                    else if (hintTiles.Length == 1 && hintTiles[0].IsPowerup)
                    {
                        ShowTileHint(hintTiles);
                    }
                    else if (hintTiles.Length == 2 && hintTiles.All(tile => tile.IsPowerup))
                    {
                        ShowPowerupMergeHint(hintTiles[0], hintTiles[1]);
                    }
                    else
                    {
                        // Different types of tiles in the chain will not be discussed yet
                    }

                    lastHintShown = Stage.World.TotalTime;
                }
            }
        }

        private void OnItemAddedToInventory(IInventoryItem item)
        {
            // Inventory item ids are compared with the booster enum names, so only booster items
            // refresh a button and other items are ignored.
            if (item.Id == BoosterType.BoosterHammer.ToString())
            {
                RefreshHammerCounter();
            }
            else if (item.Id == BoosterType.BoosterSkillCharge.ToString())
            {
                RefreshSkillChargeCounter();
            }
            else if (item.Id == BoosterType.BoosterRearrange.ToString())
            {
                RefreshBoardRearrangeCounter();
            }
            else if (item.Id == BoosterType.BoosterRowClearer.ToString())
            {
                RefreshRowClearerCounter();
            }
            else if (item.Id == BoosterType.BoosterColumnClearer.ToString())
            {
                RefreshColumnClearerCounter();
            }
        }

        private void OnItemRemovedFromInventory(IInventoryItem item)
        {
            // Same mapping as OnItemAddedToInventory: a removal refreshes the same counter as an
            // addition would.
            if (item.Id == BoosterType.BoosterHammer.ToString())
            {
                RefreshHammerCounter();
            }
            else if (item.Id == BoosterType.BoosterSkillCharge.ToString())
            {
                RefreshSkillChargeCounter();
            }
            else if (item.Id == BoosterType.BoosterRearrange.ToString())
            {
                RefreshBoardRearrangeCounter();
            }
            else if (item.Id == BoosterType.BoosterRowClearer.ToString())
            {
                RefreshRowClearerCounter();
            }
            else if (item.Id == BoosterType.BoosterColumnClearer.ToString())
            {
                RefreshColumnClearerCounter();
            }
        }

        public void RefreshHammerCounter()
        {
            // Refresh lets the button redraw its count, and its lock state where it shows one.
            this.btnHammer.Refresh();
        }

        public void RefreshSkillChargeCounter()
        {
            this.btnSkillCharge.Refresh();
        }

        public void RefreshRowClearerCounter()
        {
            this.btnRowClearer.Refresh();
        }

        public void RefreshColumnClearerCounter()
        {
            this.btnColumnClearer.Refresh();
        }

        public void RefreshBoardRearrangeCounter()
        {
            this.btnBoardRearrange.Refresh();
        }

        private async void BtnHammer_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // A null booster counts as not activatable. The helper receives true when activation
            // is not possible.
            bool canActivateBooster = hammerBooster?.CanActivate() ?? false;
            var hammerInstructionHelper = canActivateBooster ? new HammerHelper(false) : new HammerHelper(true);
            // An unknown unlock level is shown as 0.
            await OnBoosterTapped(this.btnHammer, BoosterType.BoosterHammer, Hammer.UnlockLevel ?? 0, canActivateBooster, hammerBooster.Activate, hammerInstructionHelper);
        }

        private async void BtnSkillCharge_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Skill charge passes needOnBuyBooster: false, so its buy screen is created without
            // the helper screen.
            await OnBoosterTapped(
                this.btnSkillCharge, 
                BoosterType.BoosterSkillCharge, 
                SkillChargeBooster.UnlockLevel ?? 0, 
                skillChargeBooster?.CanActivate() ?? false, 
                skillChargeBooster.Activate, 
                new SkillChargeHelper(),
                needOnBuyBooster: false
            );
        }

        private async void BtnBoardRearrange_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            await OnBoosterTapped(
                this.btnBoardRearrange, 
                BoosterType.BoosterRearrange, 
                BoardRearrangeBooster.UnlockLevel ?? 0, 
                boardRearrangeBooster?.CanActivate() ?? false, 
                boardRearrangeBooster.Activate, 
                new BoardRearrangeHelper(),
                needOnBuyBooster: false
            );
        }

        private async void BtnColumnClearer_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            await OnBoosterTapped(this.btnColumnClearer, BoosterType.BoosterColumnClearer, ColumnClearerBooster.UnlockLevel ?? 0, columnClearerBooster?.CanActivate() ?? false, columnClearerBooster.Activate, new ColumnClearerHelper());
        }

        private async void BtnRowClearer_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            await OnBoosterTapped(this.btnRowClearer, BoosterType.BoosterRowClearer, RowClearerBooster.UnlockLevel ?? 0, rowClearerBooster?.CanActivate() ?? false, rowClearerBooster.Activate, new RowClearerHelper());
        }

        /// <summary>
        /// Shared tap flow for all boosters. A locked button shows its unlock level as floating
        /// text. Taps are ignored during booster placement or when CanActivateAnyBooster refuses.
        /// Otherwise the activation function runs, then either the helper screen opens with
        /// boosters disabled or, if the booster could not be activated, the hidden helper is pushed
        /// beneath a blurred buy screen.
        /// </summary>
        private async Task OnBoosterTapped(ButtonActivateBooster btnBooster, BoosterType boosterType, int unlockLevel, bool canActivateBooster, Func<bool> activationFunction, UIMenu boosterHelperScreen, bool needOnBuyBooster = true)
        {
            if (btnBooster.IsLocked)
            {
                // The localized text is formatted with the unlock level passed in by the tap
                // handler.
                string description = Root.Instance.Localization.FormatString("UI.POIUnlockLevelDesc", unlockLevel);
                ShowFloatingText(btnBooster, description);
                return;
            }

            if (Root.Instance.GameLogic.BoosterPlacementInProgress && (Root.GetGlobalComponent<TutorialManager>().CurrentTutorial?.CanGenerateBoosters ?? true)) //Booster generation is only stopped by the first tutorial so we need to check that, everything else is handled by CanActivateAnyBooster. 
                return;

            if (CanActivateAnyBooster())
            {
                if (boosterType == BoosterType.BoosterSkillCharge)
                {
                    //You cannot have more than one Skill Charge booster activated in the pack at the same time.
                    if(Root.GetGlobalComponent<CharacterManager>().Character.Skill.HasEnoughSkillPoints())
                    {
                        string description = Root.Instance.Localization.FormatString("UI.SkillAlreadyCharged");
                        ShowFloatingText(btnBooster, description);
                        return;
                    }
                
                }

                // The activation function runs even when canActivateBooster is false, and its
                // result is not checked here; the branch below depends only on the value computed
                // at tap time.
                activationFunction?.Invoke();

                if (canActivateBooster)
                {
                    Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");
                    // Booster and skill input is switched off while the helper screen is open.
                    EnableBoosters(false);
                    Root.Instance.MenuStack.Push(boosterHelperScreen);
                }
                else
                {
                    PlayImpactSFX();
                    //game needs to prompt the user to buy this booster!
                    BuyBooster buyBoosterScreen;
                    if(needOnBuyBooster)
                    {
                        // With needOnBuyBooster the buy screen also receives the helper screen.
                        buyBoosterScreen = new BuyBooster(boosterType, boosterHelperScreen);
                    }
                    else
                    {
                        buyBoosterScreen = new BuyBooster(boosterType);
                    }

                    // The helper is pushed, then hidden at once, so it is already on the stack
                    // underneath the buy screen.
                    Root.Instance.MenuStack.Push(boosterHelperScreen);
                    boosterHelperScreen.Hide();
                    
                    await HideElementsForBuyBooster(buyBoosterScreen);
                }
            }
        }

        /// <summary>
        /// Hides every listed HUD element that is visible and drops the ones that were already
        /// hidden, so the list holds only what this call hid. The screen layer is added, and the
        /// list goes to PushScreenWithBlurAsync with the buy screen.
        /// </summary>
        private async Task HideElementsForBuyBooster(BuyBooster buyBooster)
        {
            var hideList = new List<DisplayObject>() { this.skillDisplayOriginal, this.skillDisplay, this.btnPause, this.btnHammer, this.btnSkillCharge, this.btnRowClearer, this.btnColumnClearer, this.btnBoardRearrange, this.bgRequirements, this.bgMoves, this.textMovesAmount, this.textMovesTitle};
            for (int i = 0; i < hideList.Count; i++)
            {
                DisplayObject mc = hideList[i];
                // The i-- undoes the increment after RemoveAt, so the element that shifted into
                // slot i is checked too.
                if(!mc.Visible)
                    hideList.RemoveAt(i--);
                else
                    mc.Visible = false;
            }
            hideList.Add(Layers.ScreenLayer);
            
            await FlashTools.PushScreenWithBlurAsync(buyBooster, hideList);
        }

        /// <summary>
        /// Turns mouse input on or off for both skill displays, the pause button and all booster
        /// buttons together; it does nothing while CanEnableBoosters is false.
        /// </summary>
        private void EnableBoosters(bool enable)
        {
            if (CanEnableBoosters)
            {
                List<Control> buttonList = new List<Control>() {this.skillDisplay, this.skillDisplayOriginal, this.btnPause, this.btnHammer, this.btnSkillCharge, this.btnRowClearer, this.btnColumnClearer, this.btnBoardRearrange };
                buttonList.ForEach(h => h.MouseEnabled = enable);
            }
        }

        /// <summary>
        /// The buy-booster path plays the hammer sound for every booster type.
        /// </summary>
        private void PlayImpactSFX()
        {
            Root.Instance.AudioGlobalActor?.StartAction(hammerSFX);
        }

        /// <summary>
        /// A booster can start only while input is not blocked, the level has not ended, no flyers
        /// are in flight and the level is not collecting tiles.
        /// </summary>
        private bool CanActivateAnyBooster()
        {
            return !Root.GetGlobalComponent<InputHandler>().InputBlocked &&
                   !Root.Instance.GameLogic.IsLevelEnded &&
                   Root.Instance.GameLogic.InProgressFlyerCount == 0 &&
                   !Root.Instance.Level.IsCollecting;
        }

        /// <summary>
        /// The floating text is anchored half a button height above the button's translation.
        /// </summary>
        private void ShowFloatingText(Components.UIButton button, string text)
        {
            float x = button.Translation.X;
            float y = button.Translation.Y - button.Height * .5f;
            Vector2 position = new Vector2(x, y);
            Root.Instance.ShowFloatingText(position, text);
        }

        /// <summary>
        /// Plays the requirement intro with the clone icons in the "requirementsContainer" clip on
        /// the top layer. The clones grow and gather at the screen centre, spread out, and after
        /// 1250 ms fly to the real icons, 100 ms apart. The HUD backgrounds fade in at 1250 ms as
        /// well. If the container is missing, the end step runs directly.
        /// </summary>
        private void ShowRequirementsOnStart()
        {
            DisplayObjectContainer container = Layers.TopLayer.GetChildByName("requirementsContainer") as DisplayObjectContainer;
            if(container == null)
            {
                OnRequirementsAnimatedToPlace();
                return;
            }
            
            float delay = 0;

            // Each tween carries its own Delay; the sequence built from this list at the end
            // reports one completion for the whole intro.
            List<Tween> baseAnimationTweens = new List<Tween>();
            for (int i = 0; i < container.NumChildren; i++)
            {
                IngameHUDRequirement ihr = container.GetChildAt(i) as IngameHUDRequirement;
                
                // Converts the screen-layer viewport centre into the clone's parent space, so the
                // clones gather at the visual centre.
                Vector2 posInFlash = FlashTools.LocalToOtherLocal(Layers.ScreenLayer, ihr.Parent, Root.Instance.LocalViewport.Center);
                float initialX = ihr.X;
                
                baseAnimationTweens.Add(new Tween(ihr, 1000, new TweenProperties(null){Ease = Easing.Quartic.EaseInOut, ToValues = new { ScaleX = 2.4f, ScaleY = 2.4f, Y = posInFlash.Y }, Delay = delay}));
                // The first 500 ms drift the clone right by a quarter of the viewport.
                baseAnimationTweens.Add(new Tween(ihr, 500, new TweenProperties(null){Ease = Easing.Quartic.EaseIn, ToValues = new { X = initialX + Root.Instance.LocalViewport.Width*0.25f }, Delay = delay}));
                // Next, clones are spread by three icon widths: with two children the slots are
                // -1.5 and +1.5 icon widths, with three they are -3, 0 and +3.
                baseAnimationTweens.Add(new Tween(ihr, 500, new TweenProperties(null){Ease = Easing.Quartic.EaseOut, ToValues = new { X = (-container.NumChildren / 2f + i + 0.5f) * (ihr.icon.Width*3) }, Delay = delay + 500}));
                // At 800 ms each clone's requirement text becomes visible and fades in.
                baseAnimationTweens.Add(new Tween(ihr.textRequirement, 500, new TweenProperties(null){Ease = Easing.Quartic.EaseOut, FromValues = new { Alpha = 0f }, ToValues = new { Alpha = 1f }, Delay = delay+800f, OnStart = o => {ihr.textRequirement.Visible = true;}}));
            }

            // In the first loop delay stays 0, so all clones move together; the fly-back phase
            // starts 1250 ms in.
            delay += 1250;
            baseAnimationTweens.Add(new Tween(bgMoves,  450, new TweenProperties(null){Ease = Easing.Quartic.EaseInOut , FromValues = new { Alpha = 0f }, ToValues = new { Alpha = 1f }, Delay= delay, OnStart = _ => {bgMoves.Visible = true;}})); 
            baseAnimationTweens.Add(new Tween(textMovesTitle,  450, new TweenProperties(null){Ease = Easing.Quartic.EaseInOut, FromValues = new { Alpha = 0f }, ToValues = new { Alpha = 1f }, Delay = delay,OnStart = _ => {textMovesTitle.Visible =true;}}));
            baseAnimationTweens.Add(new Tween(textMovesAmount, 450, new TweenProperties(null){Ease = Easing.Quartic.EaseInOut, FromValues = new { Alpha = 0f }, ToValues = new { Alpha = 1f }, Delay = delay, OnStart = o => {textMovesAmount.Visible = true;}}));
            baseAnimationTweens.Add(new Tween(bgRequirements, 450, new TweenProperties(null) { Ease = Easing.Quartic.EaseInOut, FromValues = new { Alpha = 0f }, ToValues = new { Alpha = 1f }, Delay = delay, OnStart = o => {bgRequirements.Visible = true;} }));
            
            // Child i is paired with requirementIcons[i], so the container must not hold more
            // children than there are icons.
            for (int i = 0; i < container.NumChildren; i++)
            {
                IngameHUDRequirement ihr = container.GetChildAt(i) as IngameHUDRequirement;
                IngameHUDRequirement targetIcon = this.requirementIcons[i];
                
                // The real icon's origin expressed in the clone's parent space is where the clone
                // lands.
                Vector2 replacePos = FlashTools.LocalToOtherLocal(targetIcon, ihr.Parent, Vector2.Zero);
                
                baseAnimationTweens.Add(new Tween(ihr.icon, 90, new TweenProperties(null) { Ease = Easing.Quartic.EaseInOut, ToValues = new { Rotation = -10f }, Delay = delay}));
                // The clone tilts to -10 and back, the return starting 337.5 ms after the tilt.
                baseAnimationTweens.Add(new Tween(ihr.icon, 90, new TweenProperties(null) { Ease = Easing.Quartic.EaseInOut, ToValues = new { Rotation = 0f }, Delay = delay+337.5f}));

                baseAnimationTweens.Add(new Tween(ihr.icon, 450, new TweenProperties(null) { Ease = Easing.Quartic.EaseInOut, ToValues = new { Width = targetIcon.icon.Width, Height = targetIcon.icon.Height }, Delay = delay}));
                baseAnimationTweens.Add(new Tween(ihr, 450, new TweenProperties(null) { Ease = Easing.Sine.EaseOut, ToValues = new { Y = replacePos.Y, Width = targetIcon.Width, Height = targetIcon.Height }, Delay = delay}));
                // When the clone arrives, the real icon becomes visible and is tinted over 350 ms.
                baseAnimationTweens.Add(new Tween(ihr, 450, new TweenProperties(null) { Ease = Easing.Sine.EaseIn, ToValues = new { X = replacePos.X }, Delay = delay, OnComplete = o =>
                {
                    targetIcon.Alpha = 1;
                    FlashTools.AnimateTint(targetIcon, 350, 0, uint.MaxValue);
                }}));

                // Each next clone starts 100 ms later, so the icons land one after another.
                delay += 100;
            }
            
            TweenSequence baseAnimation = new TweenSequence(baseAnimationTweens);
            baseAnimation.OnComplete += (_)=>
            {
                OnRequirementsAnimatedToPlace();
            };
            baseAnimation.Play(0);
        }

        /// <summary>
        /// Ends the intro: it pops the HUD elements in and keeps the pause button hidden, raises
        /// the "requirements hidden" event and removes the clone container.
        /// </summary>
        private void OnRequirementsAnimatedToPlace()
        {
            AnimShowHUDElements();                
            // The pause button stays hidden here; SetPauseButtonVisible brings it back once all
            // booster placement is finished.
            this.btnPause.Visible = false;
            Root.GetGlobalComponent<EventManager>().UI_OnLevelRequirementsHidden?.Invoke();

            DisplayObjectContainer container = Layers.TopLayer.GetChildByName("requirementsContainer") as DisplayObjectContainer;
            container?.Parent.RemoveChild(container);
        }

        /// <summary>
        /// Shows or hides the core HUD together. Only the active skill display can appear, and the
        /// skill, pause and booster elements also follow the tutorial flags. The soft tutorial
        /// button appears only while one is active.
        /// </summary>
        private void ShowHideHUDElements(bool visible)
        {
            ITutorial tutorial = Root.Instance.TutorialManager.CurrentTutorial;
            this.textMovesTitle.Visible = this.bgMoves.Visible = this.textMovesAmount.Visible = visible;
            this.skillDisplay.SetVisible(visible && !UseOriginalSkillDisplay && (tutorial?.SkillEnabled ?? true));
            this.skillDisplayOriginal.SetVisible(visible &&  UseOriginalSkillDisplay && (tutorial?.SkillEnabled ?? true));
            this.btnPause.Visible = visible && (tutorial?.PauseEnabled ?? true);
            this.boosterButtons.ForEach(btn => btn.Visible = visible && (tutorial?.BoostersEnabled ?? true));
            this.bgRequirements.Visible = visible;
            foreach(var req in requirementIcons)
            {
                req.Visible = visible;
            }
            this.btnSoftTutorial.Visible = visible && isSoftTutorialActive;
        }

        /// <summary>
        /// After the level transition, offers the soft tutorial named by a level challenge's data.
        /// It is offered only if the requirements are showing, the name parses to a known type,
        /// that tutorial was never finished, and the running challenge's scoring has a run number
        /// of 0 or less with no consecutive losses.
        /// </summary>
        private void SetVisualSoftTutorialVisibility()
        {
            if (bgRequirements.Visible)
            {
                if (Root.Instance.Level.Data is LevelChallengeLevelData)
                {
                    string tutorialTypeName = (Root.Instance.Level.Data as LevelChallengeLevelData).VisualSoftTutorial;
                    SoftTutorialType softTutorialType;
                    if (Enum.TryParse(tutorialTypeName, out softTutorialType))
                    {
                        string tutorialId = UITutorialUtils.GetIdBySoftTutorialType(softTutorialType);
                        bool alreadyShow = Root.GetGlobalComponent<TutorialManager>().IsTutorialFinished(tutorialId);
                        TrialBasedLevelCompleteScoring trialScoring = Root.GetGlobalComponent<EventActivity>()?.GetFirstRunningEventOnCurrentLevel<TenLevelChallengeEvent>()
                            .Scoring;
                        bool tutorialOnFirstWinningLevel = trialScoring?.ConsecutiveLosses == 0;
                        if (!alreadyShow && trialScoring != null && trialScoring.RunNum <= 0 && tutorialOnFirstWinningLevel)
                        {
                            // Inside this branch tutorialOnFirstWinningLevel is true, so
                            // showInstantly is false and the button appears without opening the
                            // tutorial by itself.
                            ShowSoftTutorial(softTutorialType, !tutorialOnFirstWinningLevel);
                        }
                    }
                }
            }
        }

        public void OnSetBoostersVisible(bool visible)
        {
            // Locked buttons always stay visible, so their lock and unlock level remain readable;
            // unlocked ones follow the flag.
            this.boosterButtons.ForEach(btn => btn.Visible = btn.IsLocked || visible != false);
        }

        /// <summary>
        /// Pops the HUD in with a bounce from 0.6 scale and zero alpha, 150 ms apart. When the
        /// first tween starts, every element is made visible, then the pause button is hidden
        /// again. The UI_OnHUDElementsShown event is attached only to the last tween.
        /// </summary>
        public void AnimShowHUDElements()
        {
            TweenProperties props = new TweenProperties(new { ScaleX = 0.6f, ScaleY = 0.6f, Alpha = 0f }, 0f, Easing.Bounce.EaseOut)
            {
                OnStart = _ => { ShowHideHUDElements(true); this.btnPause.Visible = false; }
            };
            Tween.From(this.skillDisplay, 500f, props);
            // The same props object is reused. Only the first tween gets the OnStart callback, and
            // Delay grows as the calls go on: 0 for the skill display, 300 for pause, 450 for the
            // quest bar, 600 to 1050 for the boosters from the column clearer to skill charge. The
            // hammer call also reads 1050.
            props.OnStart = null;
            props.Delay += 150f;
            FlashTools.AnimateTint(skillDisplay, 200f, props.Delay, uint.MaxValue);
            FlashTools.AnimateTint(skillDisplayOriginal, 200f, props.Delay, uint.MaxValue);
            props.Delay += 150f;
            Tween.From(this.btnPause, 500f, props);
            props.Delay += 150f;
            Tween.From(this.questProgress, 500f, props);

            props.Delay += 150f;
            Tween.From(this.btnColumnClearer, 500f, props);
            // Booster tints come 800 ms after each button's pop; the skill display tints use the
            // delay alone.
            float tintDelay = 800f;
            FlashTools.AnimateTint(btnColumnClearer, 200f, props.Delay + tintDelay, uint.MaxValue);
            props.Delay += 150f;
            Tween.From(this.btnRowClearer, 500f, props);
            FlashTools.AnimateTint(btnRowClearer, 200f, props.Delay + tintDelay, uint.MaxValue);
            props.Delay += 150f;
            Tween.From(this.btnBoardRearrange, 500f, props);
            FlashTools.AnimateTint(btnBoardRearrange, 200f, props.Delay + tintDelay, uint.MaxValue);
            props.Delay += 150f;
            Tween.From(this.btnSkillCharge, 500f, props);
            FlashTools.AnimateTint(btnSkillCharge, 200f, props.Delay + tintDelay, uint.MaxValue);
            props.OnComplete += _ => { Root.GetGlobalComponent<EventManager>()?.UI_OnHUDElementsShown?.Invoke(); };
            Tween.From(this.btnHammer, 500f, props);
            FlashTools.AnimateTint(btnHammer, 200f, props.Delay + tintDelay, uint.MaxValue);

            // If the icons are still transparent, as after SetTutorialRequirements, the
            // requirements fade in here.
            if (this.requirementIcons.Any() && this.requirementIcons[0]?.Alpha == 0)
            {
                Tween.To(this.bgRequirements, 500, new TweenProperties(new { Alpha = 1f }, 150f));
                foreach (var req in this.requirementIcons)
                {
                    Tween.To(req, 500, new TweenProperties(new { Alpha = 1f }, 150f));
                }
            }
        }

        private void BtnPause_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The pause flow is async, and the handler starts it without waiting for it.
            Pause().FireAndForgetTask();
        }

        /// <summary>
        /// Input to the HUD's children stays off while the pause menu is pushed, so a second tap
        /// cannot open another one. The menu opens only for a level in progress, with the HUD on
        /// top of the stack and pause allowed by any tutorial; input then comes back. When the
        /// ambient sound setting is on, the "sfx_amb_off" action plays afterwards.
        /// </summary>
        private async Task Pause()
        {
            this.MouseChildren = false;
            GameLogic gameLogic = Root.Instance.GameLogic;
            if (gameLogic != null)
            {
                if(!gameLogic.IsLevelEnded && Root.Instance.MenuStack.Top == this && (Root.Instance.TutorialManager.CurrentTutorial?.PauseEnabled ?? true))
                {
                    await FlashTools.PushScreenWithBlurAsync(new PauseMenu());
                }
            }

            this.MouseChildren = true;

            bool sfxEnabled = Root.GetGlobalComponent<PlayerSave>().SaveData.IsSfxAmbEnabled;
            if (sfxEnabled)
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_amb_off");
            }
        }

        /// <summary>
        /// The device back key maps to the pause button.
        /// </summary>
        public override InteractiveObject BackKeyHandler => this.btnPause;

        #endregion

        /// <summary>
        /// Removes the handlers added in LevelStarted and InitSkillDisplay, and the inventory
        /// handlers if a hammer booster exists, before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnMoved -= OnMoved;
            eventManager.OnMoveCounterChanged -= RefreshMoveIndicator;
            if (hammerBooster != null)
            {
                eventManager.OnItemRemoved -= OnItemRemovedFromInventory;
                eventManager.OnItemAdded -= OnItemAddedToInventory;
            }
            eventManager.OnFailSafeShuffleStarted -= ShowRearrangementAnnouncement;

            eventManager.OnSkillButtonPressed -= OnSkillTriggered;
            eventManager.OnSkillOverTotally -= OnSkillAnimationEnded;
            eventManager.OnSkillActivated -= OnSkillActivated;
            eventManager.OnClusterCollected -= OnClusterCollected;

            base.Dispose();
        }

        private void InitQuestProgress()
        {
            // The bar is shown only when CheckProgress reports something to show.
            if(this.questProgress.CheckProgress())
            {
                ShowQuestProgress();
            }
        }

        /// <summary>
        /// Updates the moves display from the fail condition's move counter; without a counter
        /// nothing changes. A reminder count from GameSettings plays the big reminder, which writes
        /// the number itself; otherwise the label is set directly. Below 4 moves the pulsing
        /// warning runs and the music state becomes "3moves".
        /// </summary>
        private void RefreshMoveIndicator()
        {
            GameLogic gameLogic = Root.GetGlobalComponent<GameLogic>();
            int? remainingMoves = gameLogic?.FailCondition.GetComponent<MoveCounterCondition>()?.GetRemaining();
            if (remainingMoves != null)
            {
                // For a reminder count the label is not set here; ShowMovesReminder updates it
                // when its animation ends.
                if (!gameLogic.IsLevelEnded && Root.GetGlobalComponent<GameSettings>().MoveReminder.Contains(remainingMoves.Value))
                {
                    ShowMovesReminder(remainingMoves.Value);
                }
                else
                {
                    this.textMovesAmount.Label = remainingMoves.Value.ToString();
                }

                string musicStateTrigger = "normal";
                // The singular title is used for 1 and for 0 moves.
                if (remainingMoves < 2)
                {
                    this.textMovesTitle.LabelID = "UI.MoveSingular";
                }
                else
                {
                    this.textMovesTitle.LabelID = "UI.Moves";
                }

                if (remainingMoves < 4 && !gameLogic.IsLevelEnded)
                {
                    // The handler is removed before it is added, so repeated refreshes never stack
                    // up duplicate ticks.
                    Ticker.Instance.Tick -= LastMovesWarning;
                    Ticker.Instance.Tick += LastMovesWarning;
                    musicStateTrigger = "3moves";
                }
                else
                {
                    Ticker.Instance.Tick -= LastMovesWarning;
                    // Above the threshold the tint and pulse scale are cleared at once.
                    Colorize.ClearColorTransform(this.textMovesAmount);
                    this.textMovesAmount.ScaleX = this.textMovesAmount.ScaleY = 1f;
                }

                if(!gameLogic.IsLevelEnded)
                {
                    Root.GetGlobalComponent<AudioGlobalActorComponent>()?.SetState("m_gameplay_bgm", musicStateTrigger);
                }
            }
        }

        /// <summary>
        /// Shows three stacked reminder lines from the skill display's bottom edge down: the count
        /// at scale 4, then two lines at scale 2. They fly in 50 ms apart, the cover flashes, and
        /// after a pause the lines shrink away in reverse order. The count line flies into the
        /// moves counter.
        /// </summary>
        private void ShowMovesReminder(int moves)
        {
            float currentY = this.skillDisplay.GetBounds(this).Bottom;

            float delay = 0;
            TextMoveReminder[] reminders = new TextMoveReminder[3];
            
            // The spoken three-moves cue plays only for exactly 3.
            if (moves == 3)//play audio for 3 moves reminder
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_three_moves_left");
            }

            for (int i = 0; i < reminders.Length; ++i)
            {
                TextMoveReminder reminder = new TextMoveReminder();
                reminders[i] = reminder;
                reminder.Name = "textMoveReminder" + i.ToString();
                this.AddChild(reminder);

                if (i == 0)
                {
                    reminder.ScaleY = reminder.ScaleX = 4f;
                    reminder.Label = Root.Instance.Localization.FormatString("UI.Moves_Reminder", moves.ToString());
                }
                else
                {
                    reminder.ScaleY = reminder.ScaleX = 2f;
                    // With fewer than 2 moves the second line uses the singular word; the other
                    // lines use "UI.Moves_Reminder" with the line index appended.
                    if (moves < 2 && i == 1)
                    {
                        reminder.Label = Root.Instance.Localization.FormatString("UI.MoveSingular");
                    }
                    else
                    {
                        reminder.Label = Root.Instance.Localization.FormatString("UI.Moves_Reminder" + i.ToString());
                    }
                }

                reminder.X = Stage.LocalViewportSize.X / 2f;
                reminder.Y = currentY;
                // Each next line starts at the previous line's bottom minus 15% of its height, so
                // the lines overlap slightly.
                currentY = reminder.GetBounds(this).Bottom - reminder.Height * 0.15f;

                // Each line comes in from 200 units lower at 1.8 scale and zero alpha over 150 ms.
                TweenProperties trans = new TweenProperties(new { Alpha = 0f, ScaleX = 1.8f, ScaleY = 1.8f, Y = reminder.Y + 200f }, delay, Easing.Cubic.EaseOut);
                Tween.From(reminder, 150f, trans);
                delay += 50;
            }
            
            // The halo is attached to the middle line at half strength.
            MovieClip halo = FlashTools.ShowEffect("FX_Glow_Bg", reminders[1]);
            halo.Alpha = 0.5f;
            halo.ScaleY = halo.ScaleX = 0.5f;
            
            // The cover fades in over 1000 ms and back out once, which gives a single flash.
            Tween.To(this.movesReminderCover, 1000, new TweenProperties(new { Alpha = 1f }) { Yoyo = true, Repeat = 1, Ease = Easing.Sine.EaseInOut});
            
            // Kept to detect a real move update while the reminder is on screen.
            string previousMovesAmount = textMovesAmount.Label;
            // After the loop delay is 150, so the exit starts 950 ms after the lines began.
            Tween.DelayedCall(delay + 800f, (x) => 
            {
                //move and shrink each sign, last to first
                float currentDelay = 0;
                for (int i = reminders.Length - 1; i >= 0; --i)
                {
                    TextMoveReminder reminder = reminders[i];
                    TweenProperties shrink = null;
                    if (i == 0) //num of moves
                    {
                        shrink = new TweenProperties(new { X = this.textMovesAmount.X, Y = this.textMovesAmount.Y, ScaleX = 0.5f, ScaleY = 0.5f, Alpha = 0f }, currentDelay, Easing.Cubic.EaseIn);
                        shrink.OnComplete = sender => 
                        { 
                            this.RemoveChild(reminder);
                            reminder.Dispose(); 
                            // If another refresh changed the label meanwhile, that newer value is
                            // kept instead of this count.
                            if (previousMovesAmount == textMovesAmount.Label) // Check if meanwhile the moves label was changed; Label will not be changed at shrink event.
                            {
                                textMovesAmount.Label = moves.ToString();
                            }
                        };
                    }
                    else
                    {
                        shrink = new TweenProperties(new { ScaleX = 0.75f, ScaleY = 0.75f, Alpha = 0f }, currentDelay, Easing.Cubic.EaseOut);
                        shrink.OnComplete = sender => { this.RemoveChild(reminder); reminder.Dispose(); };
                    }
            
                    Tween.To(reminder, 200f, shrink);
                    currentDelay += 50;
                }
            });
        }

        private void OnMoved(Tile obj = null)
        {
            this.RefreshMoveIndicator();
        }

        /// <summary>
        /// Per-tick pulse for the last moves; it removes itself and resets the counter once the HUD
        /// has no parent.
        /// </summary>
        private void LastMovesWarning(object sender, EventArgs e)
        {
            if (this.Parent == null)
            {
                Ticker.Instance.Tick -= LastMovesWarning;
                Colorize.ClearColorTransform(this.textMovesAmount);
                this.textMovesAmount.ScaleX = this.textMovesAmount.ScaleY = 1f;
                return;
            }

            // |sin(t / 250)| repeats about every 785 ms (250 * pi).
            float angle = (float)Math.Abs(Math.Sin(Ticker.Instance.GetElapsedTime() / 250.0f));
            // At angle 0 the colour is (128, 0, 0), a dark red; at angle 1 it is white. The scale
            // swings between 1 and 1.1.
            Color32 warningColor = new Color32((byte)(128 + (128 * angle)), (byte)(255 * angle), (byte)(255 * angle), 255);
            
            Colorize.Tint(this.textMovesAmount, warningColor);
            this.textMovesAmount.ScaleY = this.textMovesAmount.ScaleX = 1f + Math.Abs(angle * 0.1f);
        }

        /// <summary>
        /// The same fade props fade the background, amount and title out over 150 ms.
        /// </summary>
        public void HideMovesCounter()
        {
            TweenProperties trans = new TweenProperties(new { Alpha = 0f }, 0f, Easing.Cubic.EaseOut);
            Tween.To(this.bgMoves, 150f, trans);
            Tween.To(this.textMovesAmount, 150f, trans);
            Tween.To(this.textMovesTitle, 150f, trans);
        }

        private void HideRequirements()
        {
            TweenProperties trans = new TweenProperties(new { Alpha = 0f }, 0f, Easing.Cubic.EaseOut);
            Tween.To(this.bgRequirements, 150f, trans);
        }

        /// <summary>
        /// ShowBottomUI reverses this; neither changes Visible, only alpha.
        /// </summary>
        public void HideBottomUI()
        {
            TweenProperties trans = new TweenProperties(new { Alpha = 0f }, 0f, Easing.Cubic.EaseOut);
            this.boosterButtons.ForEach(btn => Tween.To(btn, 150f, trans));

            Tween.To(this.btnPause, 150f, trans);
        }
        
        public void ShowBottomUI()
        {
            TweenProperties trans = new TweenProperties(new { Alpha = 1f }, 0f, Easing.Cubic.EaseOut);
            this.boosterButtons.ForEach(btn => Tween.To(btn, 150f, trans));

            Tween.To(this.btnPause, 150f, trans);
        }
        
        /// <summary>
        /// For an active quest, cancels any running slide, makes the bar visible, grows it to full
        /// scale and slides it to the midpoint between the pause button's right edge and the
        /// hammer's left edge. On arrival it checks progress and hides itself after 2000 ms.
        /// Without an active quest only the bottom mask fades out.
        /// </summary>
        private void ShowQuestProgress()
        {
            if (isCharacterQuestActive)
            {
                questProgressTweenCancellationToken?.Invoke(false);
                questProgressTweenCancellationToken = new TweenCancellationToken();
                this.questProgress.Visible = true;
                // Example: pause at X -424 and hammer at 424, both 120 wide, give edges at -364
                // and 364 and a target X of 0.
                float targetX = btnPause.X + btnPause.Width / 2f + (btnHammer.X - btnHammer.Width / 2f - (btnPause.X + btnPause.Width / 2)) / 2f;
                Tween.To(this.questProgress, 450, new TweenProperties(new { ScaleX = 1f, ScaleY = 1f }, 0f, Easing.Quartic.EaseInOut));
                Tween.To(this.questProgress, 450, new TweenProperties(new { X = targetX }) { OnComplete = 
                    _ => 
                    {
                        // The HUD may have left the stage during the slide, so progress is checked
                        // only while it is still on stage.
                        if(Stage != null)
                        {
                            questProgress.CheckProgress(true);
                            Tween.DelayedCall(2000, HideQuestProgress);
                        }
                    }}, questProgressTweenCancellationToken);
                // The mask is faded in only if it is still fully transparent, so a show while the
                // mask is visible starts no new mask fade.
                if (bottomMask.Alpha == 0)
                {
                    TweenFactory.To(bottomMask, 500, new { Alpha = 1f });
                }
            }
            else
            {
                TweenFactory.To(bottomMask, 500, new { Alpha = 0f });
            }
        }

        /// <summary>
        /// Cancels the running slide, shrinks the bar to 66% of the pause button's size, slides it
        /// back onto the pause button and then hides it. The bottom mask fades out over 500 ms.
        /// Nothing happens once the HUD is off stage.
        /// </summary>
        private void HideQuestProgress(object param = null)
        {
            if (Stage != null)
            {
                questProgressTweenCancellationToken?.Invoke(false);
                questProgressTweenCancellationToken = new TweenCancellationToken();
                float x = this.btnPause.X;
                TweenFactory.To(this.questProgress, 150, new TweenProperties(new { Width = this.btnPause.Width*0.66f, Height = this.btnPause.Height*0.66f }, 0f, Easing.Sine.EaseIn));
                TweenFactory.To(this.questProgress, 150, new TweenProperties(new { X = x }) { OnComplete = _ => { if (Stage != null) { this.questProgress.Visible = false; } } }, questProgressTweenCancellationToken);
                TweenFactory.To(bottomMask, 500, new { Alpha = 0f });
            }
        }

        /// <param name="showInstantly">Determine whether the softtutorial should be automatically triggered after buttonPresentation finished</param>
        public void ShowSoftTutorial(SoftTutorialType softTutorialType, bool showInstantly)
        {
            // The active flag also lets ShowHideHUDElements keep the button visible when the HUD
            // reappears.
            isSoftTutorialActive = true;
            // The previous handler is removed first, so the button never opens two tutorials per
            // tap.
            if (OnSoftTutorialButtonTap != null)
            {
                this.btnSoftTutorial.TouchTap -= OnSoftTutorialButtonTap;
            }
            OnSoftTutorialButtonTap = (sender, touchEvent) =>
            {
                // UI input is disabled right away, and the blurred push is posted to the world
                // context so it runs later, not inside the tap.
                FlashTools.DisableUiInput(true);
                SoftTutorial softTutorial = new SoftTutorial(softTutorialType);
                Root.Instance.Stage.World.Context.Post(x => FlashTools.PushScreenWithBlurAsync(softTutorial).FireAndForgetTask(), null);
            };
            this.btnSoftTutorial.TouchTap += OnSoftTutorialButtonTap;
            this.btnSoftTutorial.Visible = true;
            this.btnSoftTutorial.Alpha = 0;
            // Fades the button in over 150 ms; with showInstantly it then triggers itself, passing
            // a null touch event.
            Tween.To(this.btnSoftTutorial, 150, new TweenProperties(new { Alpha = 1f }) { OnComplete = _ =>
            {
                if (showInstantly)
                {    
                    OnSoftTutorialButtonTap(this.btnSoftTutorial, null);
                }
            } });
        }

        #region Overrides of UserInterface.Components.UIMenu

        public override void OnFocusOut(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusOut(actionArgs);
            // Whenever another menu takes focus, the skip prompt is hidden.
            this.textSkip.Visible = false;
        }

        #endregion
    }
}
