/*
 * Runs the main screen of the ten-level challenge event. When added to stage, it loads or creates
 * a per-world state holding the score and levels completed that were last shown. It builds the
 * piano background and the reward chest template, then runs an intro sequence with input blocked:
 * the piano animates from the stored score to the event's live score, pending milestone rewards
 * are claimed and shown, the progress bar animates, and the level count advances. Resize places
 * labels and chest hitzones by projecting 3D anchors into screen space. Subscriptions and
 * templates kept in one composite disposable are released on removal from stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Game.Rewards;
using Game.Scripts;
using Game.Scripts.TenLevelChallengePianoFeature;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.ProgressBar;
using Game.SocialEvents.Rewarding;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using UserInterface.Utils;

namespace UserInterface.Screens
{
    public class TenLevelChallengeEventMain : UIMenu
    {
        [FastToken]
        public UIButton btnInfo;
        [FastToken]
        public MovieClip bgRender;
        [FastToken]
        public MovieClip progressRender;
        [FastToken]
        public TopbarSlotLife topbarEventLife;
        [FastToken]
        public TopbarSlotSC topbarSC;
        [FastToken]
        public UITimer timer;
        [FastToken]
        public UIButton btnHome;
        [FastToken]
        public UIButton btnStart;
        [FastToken]
        public Textfield textLevel_0;
        [FastToken]
        public Textfield textLevel_1;
        [FastToken]
        public Textfield textLevel_2;

        /// <summary>
        /// Event model the screen reads for scoring, end time and milestone rewarding.
        /// </summary>
        [FastToken]
        private readonly TenLevelChallengeEvent tenLevelChallengeEvent;
        /// <summary>
        /// Collects the timer subscription, the map-restore action and the background template so
        /// OnRemovedFromStage can release all of them with one Dispose.
        /// </summary>
        [FastToken]
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        [FastToken]
        private ChestContentTooltipBubble chestContentTooltipBubble;
        [FastToken]
        private GameObject rewardsObject;
        [FastToken]
        private ScoreController scoreController;
        [FastToken]
        private MilestoneController milestoneController;
        [FastToken]
        private ITenLevelChallengePianoController piano;
        /// <summary>
        /// World component that outlives this screen. Its Score and LevelsCompleted are the values
        /// last shown, and they are compared with live values to decide which animations to play.
        /// </summary>
        [FastToken]
        private TenLevelChallengeState state;

        private Game.Levels.LevelManager LevelManager => Root.GetGlobalComponent<Game.Levels.LevelManager>();
        private Game.Components.TimeManager TimeManager => Root.GetGlobalComponent<Game.Components.TimeManager>();
        private TimeSpan RemainingTime =>
            TimeManager.GetRemainingServerTime(tenLevelChallengeEvent.EndTime);
        private Game.Levels.LevelLine LevelLine => LevelManager.LevelLines[Game.Levels.LevelType.LevelChallenge];
        /// <summary>
        /// Example: with 10 available levels and 10 completed this is false, which hides the start
        /// button and marks the piano completed.
        /// </summary>
        private bool HasNextLevel => state.LevelsCompleted < LevelManager.AvailableLevelCount(Game.Levels.LevelType.LevelChallenge);
        /// <summary>
        /// Example: stored score 4 and 6 claimed tokens give 6, so six keys are whitened.
        /// </summary>
        private int ClaimedScore => GameMath.Max(state.Score, Rewarding.ClaimedTokenCount);
        private MilestoneRewarding Rewarding => tenLevelChallengeEvent.Rewarding;

        public class Redirection : Redirections.Redirection { }

        public TenLevelChallengeEventMain(TenLevelChallengeEvent tenLevelChallengeEvent) {
            this.tenLevelChallengeEvent = tenLevelChallengeEvent;
        }

        /// <summary>
        /// State must be loaded before UpdateStartButton and StartShowAsync, because both read it.
        /// </summary>
        protected override void OnAddedToStage(object sender, EventArgs e) {
            base.OnAddedToStage(sender, e);
            state = GetOrAddState();
            topbarEventLife.Init(Game.DataTables.CurrencyType.LevelChallengeLife);
            MoreLinq.ForEach(CreateSubscriptions(), disposables.Add);
            UpdateStartButton();
            btnHome.TouchTap += BtnHome_TouchTap;
            btnStart.TouchTap += BtnStart_TouchTap;
            btnInfo.TouchTap += BtnInfo_TouchTap;
            RedirectionHandler.SetComplete<Redirection>(_ => { });
            StartShowAsync().FireAndForgetTask();
        }

        /// <summary>
        /// Background and chest templates must exist before the intro, since the piano and the
        /// score and milestone controllers come from them. Input stays blocked until the whole
        /// sequence has finished.
        /// </summary>
        private async Task StartShowAsync() {
            InitBackground();
            InitChests();
            using (FlashTools.BlockInput(this)) {
                await Task.WhenAll(StartShowAnimationAsync(), StartButtonAnimationAsync());
                await StartPianoProgressingAsync();
                // ToList snapshots the unclaimed rewards before claiming, so the reward screen
                // shows what was just claimed.
                var rewards = Rewarding.AllUnclaimedRewards.SelectMany(r => r).ToList();
                Rewarding.ClaimAllUnclaimedRewards();
                // Runs after claiming so AnimateToClaimCount uses the updated ClaimsCount.
                await StartProgressBarAnimationAsync();
                await StartShowRewardsAsync(rewards);
                await StartLevelNumberProgressingAsync();
                UpdatePianoCompleted();
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e) {
            base.OnRemovedFromStage(sender, e);
            // Stops the confetti loop that UpdatePianoCompleted may have started.
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_challenge_event_completed_confetti_stop");
            // Releases the timer, shows the map again and removes the background template.
            disposables.Dispose();
        }

        protected override void OnResize(object sender, EventArgs e) {
            base.OnResize(sender, e);

            bgRender.Width = Root.Instance.LocalViewport.Width;
            bgRender.Height = Root.Instance.LocalViewport.Height;

            // After even distribution, these items are nudged by fixed pixel offsets.
            FlashTools.DistributeDisplayObjectsHorizontally(new DisplayObject[] { btnInfo, topbarEventLife, topbarSC, timer });
            topbarEventLife.X += 42.0f;
            topbarSC.X -= 21.0f;
            timer.X -= 21.0f;

            // Centers the progress render horizontally on the info button.
            progressRender.X = btnInfo.X + btnInfo.Width / 2;

            SetLabelPositions();
            SetChestsHitzonePosition();
        }

        private async Task StartShowAnimationAsync() {
            MoreLinq.ForEach(LevelTextfields(), t => t.Alpha = 0);

            // Two frames pass before labels are placed. This happens before progressRender is
            // moved offscreen, so the labels use its resting position.
            await Stage.World.WaitNextFrame();
            await Stage.World.WaitNextFrame();

            SetLabelPositions();

            // The tween target is captured from the current X before the move. Example: a resting
            // X of 300 starts at minus (render width plus label width) and eases back to 300.
            var progressTweenProperties = new TweenProperties(new {X = progressRender.X}, 0, Easing.Quadratic.EaseOut);
            var textTweenProperties = new TweenProperties(new {Alpha = 1f});

            progressRender.X = -(progressRender.Width + textLevel_0.Width);
            var progressTween = new Tween(progressRender, 500f, progressTweenProperties);

            var textTweens = LevelTextfields().Select(t => new Tween(t, 500f, textTweenProperties));

            var tweens = Enumerable.Empty<Tween>().Append(progressTween).Concat(textTweens);
            var tweenSequence = new TweenSequence(tweens);
            topbarSC.buttonAdd.Visible = true;
            var topbarObjects = new DisplayObject[] {btnInfo, topbarEventLife, topbarSC, timer};
            MoreLinq.ForEach(topbarObjects, topbarObject => {
                // Each topbar item drops in from 200 units above its current Y.
                tweenSequence.Add(new Tween(topbarObject, 500, new TweenProperties(null) {
                    FromValues = new {Y = topbarObject.Y - 200f},
                    ToValues = new {Y = topbarObject.Y},
                    Ease = Easing.Quadratic.EaseOut
                }));
            });

            tweenSequence.Play();

            await tweenSequence.WhenCompleteOrCancelled();
        }

        private async Task StartButtonAnimationAsync() {
            var tweenSequence = new TweenSequence();
            // Home slides in from the left and Start from the right, each fading in over 250 ms.
            tweenSequence.Add(new Tween(btnHome, 250, new TweenProperties(null) {
                FromValues = new {X = btnHome.X - 200, Alpha = 0f},
                ToValues = new {X = btnHome.X, Alpha = 1f},
                Ease = Easing.Quadratic.EaseOut
            }));
            tweenSequence.Add(new Tween(btnStart, 250, new TweenProperties(null) {
                FromValues = new {X = btnStart.X + 200, Alpha = 0f},
                ToValues = new {X = btnStart.X, Alpha = 1f},
                Ease = Easing.Quadratic.EaseOut
            }));

            tweenSequence.Play();

            await tweenSequence.WhenCompleteOrCancelled();
        }

        private void SetLabelPositions() {
            // Without a BdaeDisplay child, the labels keep their current positions.
            var bdaeDisplay = progressRender.Children.OfType<BdaeDisplay>().FirstOrDefault();
            if (bdaeDisplay != null)
                foreach (var (i, textfield) in LevelTextfields().Indexed()) {
                    // LabelAnchors is indexed in the same 0..2 order that LevelTextfields yields.
                    var anchor = milestoneController.LabelAnchors[i];
                    SetLabelPosition(textfield, bdaeDisplay, anchor);
                }
        }

        private void SetLabelPosition(Textfield textfield, BdaeDisplay bdaeDisplay, GameObject anchor) {
            // Position is the render translation plus the projected anchor, moved up by half the
            // text height. Example: render (300,100), anchor (120,40) and height 20 give
            // (420,130).
            var progressPosition = progressRender.Translation.ToVector2();
            var screenPositionOptional = bdaeDisplay.WorldToScreenLocal(anchor.WorldPosition);
            // A null projection leaves the textfield where it was.
            if (screenPositionOptional != null) {
                var centerOffset = new Vector2(0, textfield.Height * 0.5f);
                textfield.Translation = (progressPosition + screenPositionOptional.Value - centerOffset).ToVector3();
            }
        }

        private IEnumerable<IDisposable> CreateSubscriptions() {
            // Ticks arrive often, but flooring to whole seconds with DistinctUntilChanged calls
            // UpdateTimer only when the shown second changes.
            yield return Ticker.Instance.WhenTick()
                .Select(_ => RemainingTime.FloorToSeconds())
                .DistinctUntilChanged()
                .Subscribe(UpdateTimer);
            // The map stays hidden while this screen is up; the disposable below shows it again on
            // teardown.
            var map = Root.GetGlobalComponent<MainMenuLogic>().Map;
            map.Hide();
            yield return Disposable.Create(() => { map?.Show(); });
        }

        private void UpdateTimer(TimeSpan remainingTime) {
            // When time runs out, the screen closes itself rather than showing zero.
            if (remainingTime > TimeSpan.Zero) {
                timer.Label = Root.Instance.Localization.FormatDuration(remainingTime, 2);
            }
            else {
                Close();
            }
        }

        /// <summary>
        /// Input stays blocked until the info screen push completes.
        /// </summary>
        private async void BtnInfo_TouchTap(object sender, TouchEventArgs touchEvent) {
            using (FlashTools.BlockInput(this)) {
                await FlashTools.PushScreenWithBlurAsync(new TenLevelChallengeEventInfo(tenLevelChallengeEvent));
            }
        }

        /// <summary>
        /// The back key behaves like the home button.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnHome;

        /// <summary>
        /// The template goes into disposables so it is removed with the screen. The piano starts at
        /// the stored score with keys whitened up to ClaimedScore.
        /// </summary>
        private void InitBackground() {
            var backgroundTemplate = Root.Instance.UIComponents.AddGameObjectFromFile(
                "Templates/TenLevelChallenge/TenLevelChallenge_background.tx");
            disposables.Add(backgroundTemplate);
            piano = backgroundTemplate.GetComponentInChildren<ITenLevelChallengePianoController>();
            piano.Init(state.Score);
            piano.WhitenKeys(ClaimedScore);
            if (!HasNextLevel) {
                piano.SetCompleted();
            }
        }

        private void BtnHome_TouchTap(object sender, TouchEventArgs touchEvent) => Close();

        private void Close() {
            Root.Instance.MenuStack.Remove(this);
        }

        private void InitChests() {
            // The reward template is loaded into progressRender. Its controllers start from the
            // stored score and the current claim count and are animated later in the intro.
            rewardsObject = FlashTools.LoadTemplate(progressRender, "Templates/TenLevelChallenge/TenLevelChallenge_reward.tx",
                FlashTools.TEMPLATE_SIZE_LAYER, true);
            scoreController = rewardsObject.GetComponent<ScoreController>();
            scoreController.Score = state.Score;
            milestoneController = rewardsObject.GetComponent<MilestoneController>();
            milestoneController.ClaimCount = Rewarding.ClaimsCount;

            // Each label shows the token count its milestone requires, in the same index order as
            // the label anchors.
            foreach (var (i, textfield) in LevelTextfields().Indexed()) {
                var milestone = Rewarding.Milestone[i].RequiredTokens;
                var text = Root.Instance .Localization.FormatString("UI.Level_X", milestone);
                textfield.HtmlText = text;
            }
        }

        private void SetChestsHitzonePosition() {
            var bdaeDisplay = progressRender.Children.OfType<BdaeDisplay>().FirstOrDefault();
            if (bdaeDisplay != null) {
                var progressPosition = progressRender.Translation.ToVector2();
                // Indexes 1..3 match the numbered reward box, mesh and hitzone names.
                for (var i = 1; i < 4; i++) {
                    var anchor = rewardsObject
                        .GetChildByName(string.Format("LevelChallenge_reward_box_{0}", i), true)
                        .GetChildByName(string.Format("mesh_box{0}", i));
                    var screenPositionOptional = bdaeDisplay.WorldToScreenLocal(anchor.WorldPosition);
                    if (screenPositionOptional != null) {
                        // IconChest_TouchTap reads the chest index back from this hitzone name.
                        if (GetChildByName(string.Format("chestHitzone_{0}", i)) is MovieClip movieClip) {
                            movieClip.Translation = (progressPosition + screenPositionOptional.Value).ToVector3();
                            // This runs on every resize, so the handler is removed before it is
                            // added to keep a single TouchTap subscription per hitzone.
                            movieClip.TouchTap -= IconChest_TouchTap;
                            movieClip.TouchTap += IconChest_TouchTap;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The state is created only once per world. It is seeded from the live values, so the
        /// first visit has no difference to animate.
        /// </summary>
        private TenLevelChallengeState GetOrAddState() {
            var worldObject = Stage.World.WorldComponents;
            var tenLevelChallengeState = worldObject.GetComponent<TenLevelChallengeState>();
            if (tenLevelChallengeState == null) {
                tenLevelChallengeState = worldObject.AddComponent<TenLevelChallengeState>();
                tenLevelChallengeState.Score = tenLevelChallengeEvent.Scoring.Score;
                tenLevelChallengeState.LevelsCompleted = LevelLine.LevelsCompleted;
            }

            return tenLevelChallengeState;
        }

        private void IconChest_TouchTap(object sender, TouchEventArgs touchEvent) {
            var chestHitzone = (MovieClip) touchEvent.CurrentTarget;
            // Example: "chestHitzone_2" gives suffix 2, which is milestone index 1.
            var chestIndex = int.Parse(chestHitzone.Name.Substring(chestHitzone.Name.IndexOf('_') + 1)) - 1;
            // Only one tooltip is kept; an open one is removed and disposed before the new one is
            // made.
            if (chestContentTooltipBubble != null && chestContentTooltipBubble.Parent != null) {
                RemoveChild(chestContentTooltipBubble);
                chestContentTooltipBubble.Dispose();
            }

            var reward = Rewarding.Milestone[chestIndex].Reward;
            // The bubble is anchored at the top center of the tapped hitzone.
            chestContentTooltipBubble = new ChestContentTooltipBubbleRight(reward,
                chestHitzone.X + chestHitzone.Width / 2, chestHitzone.Y);
            chestContentTooltipBubble.TouchTap += ChestContentTooltipBubble_TouchTap;
            AddChild(chestContentTooltipBubble);
            chestContentTooltipBubble.StartShowAnimation(true);
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tapping_chest_icon");
        }

        private void ChestContentTooltipBubble_TouchTap(object sender, TouchEventArgs touchEvent) {
            // The local shadows the field. The handler is unhooked from the field's bubble, and
            // the hide animation plays on the bubble that was tapped.
            var chestContentTooltipBubble = touchEvent.CurrentTarget as ChestContentTooltipBubble;
            this.chestContentTooltipBubble.TouchTap -= ChestContentTooltipBubble_TouchTap;
            chestContentTooltipBubble.StartHideAnimation(true);
        }

        private async void BtnStart_TouchTap(object sender, TouchEventArgs touchEvent) {
            // Lives are checked before input is blocked. Without lives, the out-of-tries screen is
            // shown instead of loading a level.
            var canPlay = Root.GetGlobalComponent<Game.Components.LifeManager>().CanPlay(Game.DataTables.CurrencyType.LevelChallengeLife);
            using (FlashTools.BlockInput(this)) {
                if (canPlay) {
                    await LevelManager.LoadNextLevel(Game.Levels.LevelType.LevelChallenge);
                }
                else {
                    await FlashTools.PushScreenWithBlurAsync(new TenLevelChallengeOutOfTries());
                }
            }
        }

        /// <summary>
        /// Example: stored 3 and live 5 animate to 5 and whiten 5 keys. Live 2 after stored 3
        /// clears the whitening and whitens up to ClaimedScore.
        /// </summary>
        private async Task StartPianoProgressingAsync() {
            var oldScore = state.Score;
            state.Score = tenLevelChallengeEvent.Scoring.Score;
            // The scoring animation is skipped when the piano already shows this score.
            if (state.Score != piano.Score) {
                await piano.StartScoringTo(state.Score);
            }

            if (state.Score > oldScore) {
                piano.WhitenKeys(state.Score);
            }
            else if (state.Score < oldScore) {
                piano.ResetKeyWhitening();
                piano.WhitenKeys(ClaimedScore);
            }
        }

        private async Task StartProgressBarAnimationAsync() {
            await scoreController.AnimateToScore(state.Score);
            await milestoneController.AnimateToClaimCount(Rewarding.ClaimsCount);
        }

        private async Task StartShowRewardsAsync(IEnumerable<QuantifiedReward> rewards) {
            await ShowRewards(rewards);
        }

        /// <summary>
        /// Rewards are enumerated twice, by CombineRewards and by Count. The multi-reward sound is
        /// used only when there is more than one reward.
        /// </summary>
        private async Task ShowRewards(IEnumerable<QuantifiedReward> rewards) {
            var menu = RewardSummaries.RewardScreenFactory.CreateFromData(new RewardSummaries.Data {
                EntryId = string.Empty,
                Rewards = rewards.CombineRewards().ToList(),
                TitleId = "UI.MilestoneCompleted",
                AddToStageAudioActionLabel = rewards.Count() > 1 ? "sfx_ui_challenge_milestone_complete" : string.Empty
            });

            // With no menu this step finishes at once. Otherwise it waits until the last screen in
            // the reward chain has been shown and then removed.
            if (menu != null) {
                Root.Instance.MenuStack.Push(menu);
                var lastRewardScreen = menu.RewardScreenChain.Last();
                await lastRewardScreen.WhenAddedToStage();
                await lastRewardScreen.WhenRemovedFromStage();
            }
        }

        /// <summary>
        /// Only a change in the live completed-level count updates the button. It then glows Start
        /// if levels remain, or shows the completed screen.
        /// </summary>
        private async Task StartLevelNumberProgressingAsync() {
            var completedLevelsCount = LevelLine.LevelsCompleted;
            if (completedLevelsCount != state.LevelsCompleted) {
                state.LevelsCompleted = completedLevelsCount;
                UpdateStartButton();

                if (HasNextLevel) {
                    await GlowEffect.On(btnStart).Play();
                }
                else {
                    await ShowEventCompletedScreenAsync();
                }
            }
        }

        private async Task ShowEventCompletedScreenAsync() {
            var screen = new EventStatus(tenLevelChallengeEvent, EventStatus.EventStatusStates.Completed);
            await FlashTools.PushScreenWithBlurAsync(screen);
        }

        /// <summary>
        /// Sets the piano's final look and starts or stops the confetti loop to match.
        /// </summary>
        private void UpdatePianoCompleted() {
            if (HasNextLevel) {
                piano.SetIncompleted();
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_challenge_event_completed_confetti_stop");
            }
            else {
                piano.SetCompleted();
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_challenge_event_completed_confetti_lp");
            }
        }

        private void UpdateStartButton() {
            // The label is the next level number; for example, 3 completed shows "4".
            btnStart.Label = $"{state.LevelsCompleted + 1}";
            btnStart.Visible = HasNextLevel;
        }

        /// <summary>
        /// The fixed order lines up with milestone indexes 0..2 and with LabelAnchors.
        /// </summary>
        private IEnumerable<Textfield> LevelTextfields() {
            yield return textLevel_0;
            yield return textLevel_1;
            yield return textLevel_2;
        }
    }
}
