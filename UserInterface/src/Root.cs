/*
 * Root is the UI's root display object. It sets up screen layers and menu types, listens to game
 * events and turns them into screens and popups on its MenuStack, and drives scene transitions,
 * narrative fades, currency flyers and debug overlays. The constructor only records the singleton
 * and safe-area insets. Because Stage exists only once the clip is added to the stage,
 * Root_AddedToStage does the real setup and OnLoadedScene finishes it, either at once or after the
 * world's LoadedScene event. Root_RemovedFromStage undoes those subscriptions. Handlers share
 * MenuStack, the transition and fade state, and UI input blocking, which is switched off and back
 * on in pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Game;
using Game.Characters;
using Game.Components;
using Game.Components.CampaignMap;
using Game.DataTables;
using Game.Inventories;
using Game.Leaderboard;
using Game.Levels;
using Game.Narrative;
using Game.Online;
using Game.Rewards;
using Game.Scripts;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Util;
using Ixtarex.VSS;
using Manhattan;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using UserInterface.Screens;
using UserInterface.Utils;
using static UserInterface.Utils.FlyerFactory;
using Stage = Ixtarex.Engine.UI.Flash.Display.Stage;

namespace UserInterface
{
#pragma warning disable CS0169, CS0067
    /// <summary>
    /// Singleton UI root that also owns the menu stack, as declared by IMenusStackOwner. Static
    /// members such as ShowFpsCounter and ShowSafeArea go through Instance, so a Root must have
    /// been constructed before they are used.
    /// </summary>
    public class Root : MovieClip, IMenusStackOwner
    {
        /// <summary>
        /// Set in the constructor, so the most recently constructed Root wins.
        /// </summary>
        public static Root Instance { get; private set; }
        /// <summary>
        /// These accessors look the component up again on every read instead of caching it. They
        /// can therefore return a different or null component after the world changes.
        /// </summary>
        public Ixtarex.VSS.AudioGlobalActorComponent AudioGlobalActor => GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>();
        public Game.Scripts.GameLogic GameLogic => GetGlobalComponent<Game.Scripts.GameLogic>();
        public Game.Inventories.Inventory Inventory => GetGlobalComponent<Game.Inventories.Inventory>();
        public Game.Scripts.Level Level => GetGlobalComponent<Game.Scripts.Level>();
        public Ixtarex.Engine.LocalizationComponent Localization => GetGlobalComponent<Ixtarex.Engine.LocalizationComponent>();
        public Game.Rewards.RewardFacade RewardFacade => GetGlobalComponent<Game.Rewards.RewardFacade>();
        public Game.Store.StoreManager StoreManager => GetGlobalComponent<Game.Store.StoreManager>();
        public Game.Tutorials.TutorialManager TutorialManager => GetGlobalComponent<Game.Tutorials.TutorialManager>();
        /// <summary>
        /// Static, and it goes through GameApplication's world instead of Stage.World, so it also
        /// works before this Root is on a stage and from static members.
        /// </summary>
        public static T GetGlobalComponent<T>() where T : Ixtarex.Engine.Component => GameApplication.Instance.World.GetGlobalComponent<T>();

        /// <summary>
        /// Falls back to Time.Zero while the root is not on a stage, because then Stage is null.
        /// </summary>
        public Ixtarex.Engine.Time TotalTime => Stage?.World.TotalTime ?? Ixtarex.Engine.Time.Zero;

        /// <summary>
        /// Created with the root and never replaced, so its event subscriptions and registered menu
        /// types last for the object's whole life.
        /// </summary>
        public MenuStack MenuStack { get; } = new MenuStack();

        public Redirection Redirection { get; set; }

        /// <summary>
        /// Lazily finds or creates the "UIComponents" game object under the world root. The cached
        /// reference is replaced when it is missing or disposed, for example after the world's
        /// objects were torn down.
        /// </summary>
        public GameObject UIComponents
        {
            get
            {
                if (uiComponentsRoot == null || uiComponentsRoot.IsDisposed())
                {
                    GameObject worldRoot = Stage.World.Root;
                    // An existing child with that name is reused before a new one is added, so
                    // losing the cached reference does not keep adding duplicates.
                    uiComponentsRoot = worldRoot.GetChildByName("UIComponents", false) ?? worldRoot.AddGameObject(null, "UIComponents");
                    // CanSave false keeps this UI-only object out of saved world data.
                    uiComponentsRoot.CanSave = false;
                }

                return uiComponentsRoot;
            }
        }

        /// <summary>
        /// Safe-area top inset, captured once in the constructor. StageResized subtracts it from
        /// the 1920 design height.
        /// </summary>
        public static int topNotchSize { get; private set; }

        /// <summary>
        /// Safe-area bottom inset, also captured once in the constructor.
        /// </summary>
        public static int bottomNotchSize { get; private set; }

        #region Initialization

        /// <summary>
        /// Most setup waits for AddedToStage because Stage, Layers and the world scene are not
        /// available yet. MouseEnabled false keeps the root container itself from taking pointer
        /// input.
        /// </summary>
        public Root()
        {
            Instance = this;
            MouseEnabled = false;

            AddedToStage += Root_AddedToStage;
            RemovedFromStage += Root_RemovedFromStage;

            PlatformInfo.SafeAreaInsets safeAreaInsets = PlatformInfo.GetSafeAreaInsets();
            topNotchSize = safeAreaInsets.Top;

            bottomNotchSize = safeAreaInsets.Bottom;
        }

        /// <summary>
        /// Minimum gap between two floating texts. ShowFloatingText drops calls that come sooner.
        /// </summary>
        private readonly Ixtarex.Engine.Time kFloatingTextCooldownTime = Ixtarex.Engine.Time.FromSeconds(1.2f);
        /// <summary>
        /// Application time of the last floating text actually shown. Calls dropped by the cooldown
        /// leave it unchanged.
        /// </summary>
        private Ixtarex.Engine.Time LastFloatingTextTime;
        public static IReadOnlyList<QuantifiedReward> winStreakEventPreviousBoosters;

        public readonly UIInputBlocker InputBlocker = new UIInputBlocker();
        private Textfield fpsCounter = null;
        /// <summary>
        /// Full-viewport fill used for narrative fades. FadeBegin creates or reuses it and FadeEnd
        /// may dispose it.
        /// </summary>
        private Sprite fadeCover;
        /// <summary>
        /// Alpha source polled on every tick by UpdateFade. A null value means no fade is running.
        /// </summary>
        private Func<float> fadeAlpha;
        public IconCurrencies IconDisplay = new IconCurrencies();
        /// <summary>
        /// Tracks whether a transition cover is up. ShowTransitionCover and HideTransitionCover
        /// check it so only one cover is created per transition.
        /// </summary>
        public bool isInTransitionCover = false;
        private GameObject uiComponentsRoot;
        /// <summary>
        /// When true at the moment SceneLoaded runs for the main menu, the transition cover is not
        /// hidden once the map is created, and stays up for other code to handle.
        /// </summary>
        public bool IsEventMenuRedirectionNeeded = false;

        /// <summary>
        /// Debug toggle. The getter reports whether a counter exists. Setting true builds a green,
        /// glow-outlined text field at the bottom of the debug layer and hooks UpdateFpsCounter to
        /// the ticker. Setting false unhooks, detaches and disposes it. Repeating the same value
        /// does nothing.
        /// </summary>
        [Debug("Diagnostics")]
        public static bool ShowFpsCounter
        {
            get => Instance.fpsCounter != null;
            set
            {
                if (value)
                {
                    if (Instance.fpsCounter == null)
                    {
                        Instance.fpsCounter = new Textfield();
                        Instance.fpsCounter.MouseEnabled = false;

                        var textFormat = Instance.fpsCounter.TextFormat;
                        textFormat.Color32 = Color32.Green;
                        textFormat.FontSize = 40;
                        Instance.fpsCounter.TextFormat = textFormat;

                        Instance.fpsCounter.Filters = new Filter[] { new GlowFilter(Color32.Black, 6, 6, 2, false) };
                        Instance.fpsCounter.Text = "- FPS";
                        Instance.fpsCounter.Name = "fpsCounter";

                        // The viewport height minus the field's own height places the counter at
                        // the bottom edge of the debug layer.
                        Instance.fpsCounter.Y = Layers.DebugLayer.Stage.LocalViewportSize.Y - Instance.fpsCounter.Height;

                        Layers.DebugLayer.AddChild(Instance.fpsCounter);

                        // The tick handler is static, so it reaches the counter through Instance.
                        Ticker.Instance.Tick += UpdateFpsCounter;
                    }
                }
                else
                {
                    if (Instance.fpsCounter != null)
                    {
                        // Unhooking before disposal keeps a later tick from touching a disposed
                        // field.
                        Ticker.Instance.Tick -= UpdateFpsCounter;
                        Instance.fpsCounter.Parent.RemoveChild(Instance.fpsCounter);
                        Instance.fpsCounter.Dispose();
                        Instance.fpsCounter = null;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the counter on each tick and colours it by frame rate: below 23 red, from 23
        /// to under 30 yellow, 30 or more green. For example, 27 FPS shows yellow "27 FPS".
        /// </summary>
        private static void UpdateFpsCounter(object sender, EventArgs e)
        {
            if (Instance.fpsCounter == null)
            {
                return;
            }

            // If the counter lost its stage, for example because the debug layer was torn down, it
            // switches itself off through the setter, which unhooks and disposes it.
            if (Instance.fpsCounter.Stage == null)
            {
                ShowFpsCounter = false;
                return;
            }

            if (GameApplication.Instance.FrameStats.FPS < 23)
            {
                Instance.fpsCounter.TextColor32 = Color32.Red;
            }
            else if (GameApplication.Instance.FrameStats.FPS < 30)
            {
                Instance.fpsCounter.TextColor32 = Color32.Yellow;
            }
            else
            {
                Instance.fpsCounter.TextColor32 = Color32.Green;
            }

            Instance.fpsCounter.Text = string.Format("{0} FPS", GameApplication.Instance.FrameStats.FPS);
        }

        /// <summary>
        /// Shows a floating text on the top layer at most once per cooldown. Later calls are
        /// dropped, not queued. For example, with one shown at 10.0 s and a 1.2 s cooldown, a call
        /// at 11.0 s is dropped, one at exactly 11.2 s is also dropped because the test is strict,
        /// and one at 11.3 s is shown.
        /// </summary>
        public void ShowFloatingText(Ixtarex.Engine.Vector2 stagePos, string text)
        {
            Ixtarex.Engine.Time now = GameApplication.Instance.ApplicationTime;
            Ixtarex.Engine.Time nextFloatingTextTime = LastFloatingTextTime + kFloatingTextCooldownTime;

            if (nextFloatingTextTime < now)
            {
                FloatingText flText = new FloatingText();
                Layers.TopLayer.AddChild(flText);

                flText.Init(stagePos, text);

                LastFloatingTextTime = now;
            }
        }

        /// <summary>
        /// Starts a narrative fade. It reuses the existing cover sprite or creates one, fills it
        /// with a viewport-sized rectangle, puts it on the top layer, and hooks UpdateFade so the
        /// alpha follows the event's Alpha function on every tick until FadeEnd.
        /// </summary>
        public void FadeBegin(NarrativeFadeBeginEventArgs fadeBeginArgs)
        {
            if (fadeCover == null)
            {
                fadeCover = new Sprite()
                {
                    Alpha = fadeBeginArgs.Alpha(),
                    Name = kFadeCoverName
                };
            }
            else
            {
                fadeCover.Alpha = fadeBeginArgs.Alpha();
                fadeCover.Name = kFadeCoverName;
            }

            // Fill colour 0, drawn from the origin across the full local viewport so the cover
            // spans the screen.
            fadeCover.Graphics.BeginFill(0);
            fadeCover.Graphics.DrawRect(0, 0, Stage.LocalViewport.Width, Stage.LocalViewport.Height);

            Layers.TopLayer.AddChild(fadeCover);

            // The function itself is kept, not its current value, so the narrative can animate the
            // alpha over time.
            fadeAlpha = fadeBeginArgs.Alpha;
            fadeCover.Alpha = fadeAlpha();

            Ticker.Instance.Tick += UpdateFade;
        }

        /// <summary>
        /// Ends a fade. With DontDestroySprite set, the cover stays attached at its last alpha and
        /// is reused by the next FadeBegin. Otherwise it is detached and disposed. A missing cover
        /// is only logged to the crash-reporting log.
        /// </summary>
        public void FadeEnd(NarrativeFadeEndEventArgs fadeEndArgs)
        {
            // Unhooked first so no further alpha updates arrive while the cover is being removed.
            Ticker.Instance.Tick -= UpdateFade;

            if (fadeEndArgs.DontDestroySprite == false)
            {
                if (fadeCover == null)
                {
                    FirebaseCrashlytics.Instance.Log("There is no cover to remove");
                }
                else
                {
                    fadeCover.Parent.RemoveChild(fadeCover);
                    fadeCover.Dispose();
                    fadeCover = null;
                }
            }

            // Cleared in both cases, so any UpdateFade still hooked removes itself on its next
            // tick.
            fadeAlpha = null;
        }
        #endregion

        #region UI Callbacks

        public const float outline = 16;
        public const float CloseButtonDistance = 42;
        public const float GreenButtonDistance = 228;

        /// <summary>
        /// Name given to the transition cover so HideTransitionCover can find it on the Stage.
        /// </summary>
        public const string kTransitionConstantName = "transitionCover";
        /// <summary>
        /// Name given to each currency flyer icon created in ShowCurrencyFlyer.
        /// </summary>
        public const string kFlyerName = "flyerIcon";
        /// <summary>
        /// Name given to the narrative fade cover sprite.
        /// </summary>
        private const string kFadeCoverName = "fadeOutCover";

        /// <summary>
        /// Animates reward icons flying into a top-bar slot. "Gold" targets the coin slot with 10
        /// flyers, a coin sound and the "GoldFlyer" frame. "ActionPoint" targets the star slot with
        /// one flyer and a key sound. "Life" targets the life slot with one flyer. Any other icon
        /// needs overrideEndSlot; without one the method returns at once and the callback is never
        /// invoked. overrideEndSlot and overrideNumberOfFlyers win over these defaults. The task
        /// ends when every tween completes or is cancelled.
        /// </summary>
        public async Task ShowCurrencyFlyer(string icon, Ixtarex.Engine.Vector2 startPos, float startScale = 0.8f, int? overrideNumberOfFlyers = null, Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer overrideEndSlot = null, Action<object> callback = null, TweenCancellationToken tweenCancellationToken = null)
        {
            // Without a caller token a private one is made for the sequence. UpdateEndSlot checks
            // only the caller's token, so with none passed every arrival updates the slot.
            TweenCancellationToken currentTweenCancellationToken = tweenCancellationToken ?? new TweenCancellationToken();

            DisplayObjectContainer endSlot = null;

            int flyerCount = 1;

            switch (icon)
            {
                case "Gold":
                    endSlot = Topbar.Instance.topbarSC.icon;
                    flyerCount = 10;

                    GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>()?.StartAction("sfx_anim_collect_coins");

                    icon = "GoldFlyer";
                    break;
                case "ActionPoint":
                    endSlot = Topbar.Instance.topbarStar.icon;

                    GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>()?.StartAction("sfx_anim_collect_key");
                    break;
                case "Life":
                    endSlot = Topbar.Instance.topbarLife.icon;
                    break;
                default:
                    if (overrideEndSlot == null)
                    {
                        return;
                    }
                    break;
            }

            if (overrideEndSlot != null)
            {
                endSlot = overrideEndSlot;
            }

            if (overrideNumberOfFlyers.HasValue)
            {
                flyerCount = overrideNumberOfFlyers.Value;
            }

            // startPos arrives in global coordinates, and the slot's pivot is converted into the
            // top layer's space, so both tween endpoints share the top layer's coordinates.
            startPos = Layers.TopLayer.GlobalToLocal(startPos);

            Ixtarex.Engine.Vector2 slotCenter = FlashTools.LocalToOtherLocal(endSlot, Layers.TopLayer, endSlot.Pivot);

            // All flyers' tweens go into one sequence so a single await covers every flyer.
            TweenSequence sequence = new TweenSequence(null, currentTweenCancellationToken);

            // Shared across all arrivals so each arrival can cut the previous slot bounce short
            // before starting a new one.
            Tween bounceTween = null;

            for (int i = 0; i < flyerCount; i++)
            {
                IconCurrencies flyerIcon = new IconCurrencies();
                flyerIcon.Name = kFlyerName;
                flyerIcon.GotoAndStop(icon);
                flyerIcon.ScaleX = flyerIcon.ScaleY = startScale;
                flyerIcon.X = startPos.X;
                flyerIcon.Y = startPos.Y;

                Layers.TopLayer.AddChildAt(flyerIcon, endSlot);

                FlashTools.LoadTemplate(flyerIcon, "Templates/UIParticles/ItemTrail.tx");

                // First hop scatters the icon. If NextDouble yields r in [0, 1), the X offset (0.1
                // + r) × 0.3W − 0.15W ranges from −0.12W to just under 0.18W, and the Y offset r ×
                // 0.1H − 0.025H ranges from −0.025H to just under 0.075H. With W = 1080 that is
                // about −130 to +194 horizontally.
                sequence.Add(new Tween
                {
                    Target = flyerIcon,
                    Duration = Game.Random.Range(150, 300),
                    ToValues = new
                    {
                        X = flyerIcon.X + (0.1f + Game.Random.NextDouble()) * Stage.LocalViewport.Width *
                            0.3f - Stage.LocalViewport.Width *
                            0.15f,
                        Y = flyerIcon.Y + Game.Random.NextDouble() * Stage.LocalViewport.Height *
                            0.1f - Stage.LocalViewport.Height *
                            0.025f,
                    },
                    Ease = Easing.Cubic.EaseOut
                });

                // Staggers the flyers' second hop. Flyer 0 waits 150, flyer 9 of a gold burst
                // waits 150 + 9 × 50 = 600, so icons reach the slot one after another.
                float moveToDelay = 150 + i * 50f;

                // Two tweens added together on the same icon. Y eases in while X eases out, which
                // bends the path into a curve, and the icon scales back to 1. Both have the same
                // delay and duration, so hooking arrival only to the X tween's completion still
                // fires when the icon is at the slot.
                sequence.Add(new List<Tween>
                {
                    new Tween
                    {
                        Target = flyerIcon,
                        Duration = 500,
                        ToValues = new {Y = slotCenter.Y, ScaleX = 1f, ScaleY = 1f},
                        Delay = moveToDelay,
                        Ease = Easing.Cubic.EaseIn
                    },
                    new Tween
                    {
                        Target = flyerIcon,
                        Duration = 500,
                        ToValues = new {X = slotCenter.X},
                        Delay = moveToDelay,
                        Ease = Easing.Cubic.EaseOut,
                        OnComplete = sender => UpdateEndSlot(flyerIcon)
                    }
                });
            }

            sequence.Play();

            // Completes on cancellation too, so the callback below runs whether or not the
            // animation finished.
            await sequence.WhenCompleteOrCancelled();

            callback?.Invoke(null);

            // Runs once per arriving icon unless the caller's token has fired. It disposes the
            // icon, re-enables the slot's label updating, pops the label to 1.4 scale if it is
            // below 1.2, restarts the slot bounce and plays the impact particles. A 10-coin burst
            // therefore bounces the slot 10 times.
            void UpdateEndSlot(IconCurrencies arrivedIcon)
            {
                if (tweenCancellationToken == null || tweenCancellationToken.HasBeenInvoked == false)
                {
                    arrivedIcon.Parent.RemoveChild(arrivedIcon);
                    arrivedIcon.Dispose();

                    if (endSlot != null)
                    {
                        // The end slot may be a TopbarSlot itself or an element nested directly
                        // inside one, so both cases are checked.
                        if (endSlot is TopbarSlot topbarSlot)
                        {
                            topbarSlot.DisableUpdating = false;

                            // The label is only enlarged when it has shrunk back below 1.2, so
                            // closely spaced arrivals do not keep resetting a label that is still
                            // large.
                            if (topbarSlot.LabelSprite.ScaleX < 1.2f)
                            {
                                topbarSlot.LabelSprite.ScaleX = topbarSlot.LabelSprite.ScaleY = 1.4f;
                            }
                        }
                        else if (endSlot.Parent is TopbarSlot parentTopbarSlot)
                        {
                            parentTopbarSlot.DisableUpdating = false;

                            if (parentTopbarSlot.LabelSprite.ScaleX < 1.2f)
                            {
                                parentTopbarSlot.LabelSprite.ScaleX = parentTopbarSlot.LabelSprite.ScaleY = 1.4f;
                            }
                        }

                        // Killing the running bounce before starting another keeps two bounces
                        // from fighting over the slot's scale.
                        bounceTween?.Kill(true);
                        // Bounces from the slot's current ScaleX up to 1.4 over 200.
                        bounceTween = FlashTools.AnimateBounce(endSlot, 200, endSlot.ScaleX, 1.4f);

                        FlashTools.LoadTemplate(endSlot, "Templates/UIParticles/ItemImpact.tx");
                    }
                }
            }
        }
        #endregion

        #region Transitions

        /// <summary>
        /// Shows the cloud transition cover, centred horizontally and added to the Stage itself
        /// rather than to a layer. It returns the cover's AnimToMidTask so a scene load can wait
        /// until the screen is covered. If a cover is already up, it returns an already-completed
        /// task and creates nothing.
        /// </summary>
        public Task ShowTransitionCover()
        {
            if (isInTransitionCover == false)
            {
                isInTransitionCover = true;
                AudioGlobalActor?.StartAction("sfx_transition_cloud_in");

                TransitionCover transitionCover = new TransitionCover();
                transitionCover.Name = kTransitionConstantName;
                transitionCover.Anchor(VerticalAnchor.CENTER);
                transitionCover.X = Stage.LocalViewport.Width / 2;
                Stage.AddChild(transitionCover);

                return transitionCover.AnimToMidTask;
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Plays the cover's "go" label, which is found by name on the Stage. The flag is cleared
        /// even if no cover was found, so the next ShowTransitionCover builds a new one.
        /// </summary>
        public void HideTransitionCover()
        {
            if (isInTransitionCover)
            {
                if (Stage.GetChildByName(kTransitionConstantName) is TransitionCover transitionCover)
                {
                    transitionCover.GotoAndPlay("go");
                }

                AudioGlobalActor?.StartAction("sfx_transition_cloud_out");

                isInTransitionCover = false;
            }
        }

        /// <summary>
        /// Routes narrative transition events to FadeBegin or FadeEnd. Any other subtype is
        /// ignored.
        /// </summary>
        private void NarrativeTransition(NarrativeTransitionEventArgs args)
        {
            switch (args)
            {
                case NarrativeFadeBeginEventArgs fadeBeginArgs:
                    FadeBegin(fadeBeginArgs);
                    break;
                case NarrativeFadeEndEventArgs fadeEndArgs:
                    FadeEnd(fadeEndArgs);
                    break;
            }
        }

        /// <summary>
        /// Tick handler for fades. It unhooks itself once the cover or the alpha source is gone, so
        /// a forgotten subscription cleans itself up.
        /// </summary>
        private void UpdateFade(object sender, EventArgs args)
        {
            if (fadeCover != null && fadeAlpha != null)
            {
                fadeCover.Alpha = fadeAlpha();
            }
            else
            {
                Ticker.Instance.Tick -= UpdateFade;
            }
        }

        #endregion transitions

        #region Internal

        /// <summary>
        /// Stacks popups by priority. If the top menu is a PopupGeneric with higher priority than
        /// the new popup, the new one is inserted just below it and hidden. Otherwise, including
        /// equal priority or a non-PopupGeneric top, every PopupGeneric in the stack is hidden and
        /// the new popup is pushed with blur. For example, top priority 5 and new priority 3
        /// inserts below; new priority 5 shows on top.
        /// </summary>
        public void PushPopup(UIMenu popup)
        {
            if (MenuStack.Top is PopupGeneric popupGeneric)
            {
                //Whoever has the highest priority will show over the other
                if (popup.Priority < popupGeneric.Priority)
                {
                    MenuStack.Insert(MenuStack.Count - 1, popup);
                    popup.Visible = false;
                }
                else
                {
                    ShowPopup();
                }
            }
            else
            {
                ShowPopup();
            }

            void ShowPopup()
            {
                // The new popup is not in the stack yet, so only the older generic popups are
                // hidden and just the newest remains visible.
                foreach (Menu menu in MenuStack.Where((Menu menu) => menu is PopupGeneric))
                {
                    menu.Visible = false;
                }

                // Fire-and-forget, so PushPopup returns before the push animation completes.
                // Callers that wire events right after pushing rely on the popup object, not on it
                // being shown.
                FlashTools.PushScreenWithBlurAsync(popup).FireAndForgetTask();
            }
        }

        /// <summary>
        /// Removes the popup by reference without any of PushPopup's priority handling.
        /// </summary>
        public void RemovePopup(UIMenu popup)
        {
            MenuStack.Remove(popup);
        }

        /// <summary>
        /// Returns to the Splash screen after resetting the world Context. An existing Splash is
        /// kept and everything above it popped; otherwise the stack is emptied and a fresh Splash
        /// pushed. In both branches Splash ends on top, which the casts below rely on.
        /// </summary>
        public void PopToSplash(bool hideButtons = true)
        {
            Stage.World.Context.Reset();

            if (MenuStack.Contains(typeof(Splash)))
            {
                MenuStack.PopAllAbove(typeof(Splash));
            }
            else
            {
                MenuStack.PopAll();
                MenuStack.Push(typeof(Splash));
            }

            if (hideButtons)
            {
                ((Splash)MenuStack.Top).btnStart.Visible = false;
                ((Splash)MenuStack.Top).btnConnect.Visible = false;
            }
        }

        /// <summary>
        /// Main setup, run only on the first add because the handler unhooks itself. Order matters:
        /// the scale is set once before hooking resize, Layers.Init must precede RegisterMenus
        /// because registration references the layers, and MenuStack change logging is hooked last.
        /// </summary>
        private void Root_AddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= Root_AddedToStage;

            StageResized(this, EventArgs.Empty);
            Stage.StageResized += StageResized;

            SubscribeGameEvents();

            Layers.Init(Stage);
            RegisterMenus();

            GetGlobalComponent<InputHandler>().OnBackKeyReleased += BackKeyReleased;

            // If the main menu is already loaded, the world event has already fired, so
            // OnLoadedScene is called directly with a null sender. Otherwise it waits for the
            // world's LoadedScene.
            if (GetGlobalComponent<LevelManager>().IsInMainMenu)
            {
                OnLoadedScene(null, null);
            }
            else
            {
                Stage.World.LoadedScene += OnLoadedScene;
            }

            MenuStack.StackChanged += MenuStackChanged;
        }

        /// <summary>
        /// Second setup phase. It pushes Splash when in the main menu, hooks scene loading,
        /// leaderboard queries, render-scale updates, redirections and IAP refreshes, and pushes
        /// the HUD if a level is already loaded. Root_RemovedFromStage removes each of these
        /// subscriptions.
        /// </summary>
        private void OnLoadedScene(object sender, Ixtarex.Engine.World.LoadingEventArgs args)
        {
            if (Stage == null)
            {
                return;
            }

            // A non-null sender means the world event called this, so it unhooks to run only once.
            // A direct call passes null and was never hooked.
            if (sender != null)
            {
                Stage.World.LoadedScene -= OnLoadedScene;
            }

            LevelManager levelManager = GetGlobalComponent<LevelManager>();

            if (levelManager.IsInMainMenu)
            {
                MenuStack.Push(typeof(Splash));
            }

            levelManager.SceneLoading += SceneLoading;
            levelManager.SceneLoaded += SceneLoaded;

            LeaderboardComponent leaderboardComponent = GetGlobalComponent<LeaderboardComponent>();
            leaderboardComponent.EventReactor.OnStarted += QueryStarted;
            leaderboardComponent.EventReactor.OnEnded += QueryEnded;

            if (Level?.IsLoaded ?? false)
            {
                LevelLoaded();
            }

            Stage.StageResized += StageResizedWindows;

            GameApplication.Instance.GetSystem<CaptainPlanet>().OnRedirectFromPopup += HandlePopupRedirection;
            GameApplication.Instance.GetSystem<IAPManager>().OnIapRefreshed += Root_OnIapRefreshed;
        }

        /// <summary>
        /// A leaderboard query blocks UI input until QueryEnded re-enables it.
        /// </summary>
        private void QueryStarted(ReactEventArgs obj)
        {
            FlashTools.DisableUiInput(true);
        }

        private void QueryEnded(ReactEventArgs obj)
        {
            FlashTools.DisableUiInput(false);
        }

        /// <summary>
        /// Blocks input and marks loading for the whole scene load. The cover is shown only when
        /// loading a level or when a MainMenu exists in the stack, so the first load from Splash
        /// into the main menu runs without it. Adding the cover task as a reaction lets the load
        /// wait for it.
        /// </summary>
        private void SceneLoading(object sender, SceneLoadEventArgs args)
        {
            FlashTools.DisableUiInput(true);
            MainMenuLogic.IsLoading = true;

            MainMenu mainMenu = MenuStack.GetMenuByType<MainMenu>();

            if (args.LevelInfo != null || mainMenu != null)
            {
                args.AddReaction(ShowTransitionCover());
            }
        }

        /// <summary>
        /// Finishes a scene load. With a MainMenu in the stack, everything above EventMain or, if
        /// there is none, above MainMenu is popped. For a level the cover hides at once; for the
        /// main menu it hides only after the map is created. Without a MainMenu it hides at once.
        /// Input and the loading flag are restored in every case.
        /// </summary>
        private void SceneLoaded(object sender, SceneLoadEventArgs args)
        {
            EventManager eventManager = GetGlobalComponent<EventManager>();
            MainMenu mainMenu = MenuStack.GetMenuByType<MainMenu>();
            // A null LevelInfo means the loaded scene is the main menu rather than a level.
            bool isMainMenu = args.LevelInfo == null;
            // Captured at load time, so changing the flag afterwards does not affect this load's
            // deferred cover hide.
            bool canHideTransitionCover = !IsEventMenuRedirectionNeeded;

            if (mainMenu != null)
            {
                if (isMainMenu)
                {
                    mainMenu.Enter();
                }

                // The cast gives ?? a common type, so EventMain takes precedence over MainMenu as
                // the menu left on top.
                Menu topMenu = (Menu)MenuStack.GetMenuByType<EventMain>() ?? mainMenu;
                MenuStack.PopAllAbove(topMenu);

                if (isMainMenu)
                {
                    mainMenu.MoveCameraToNextPOI = true;
                    // Rewards queued for the main menu are reloaded each time the main menu scene
                    // returns.
                    MainMenu.RewardToShow.ForEach(reward => reward.Reload());
                    eventManager.MainMenuMapCreated += OnMainMenuMapCreated;
                }
                else
                {
                    HideTransitionCover();
                }
            }
            else
            {
                HideTransitionCover();
            }

            GetGlobalComponent<SWFComponent>()?.Input.Reset();
            MainMenuLogic.IsLoading = false;
            FlashTools.DisableUiInput(false);

            if (isMainMenu)
            {
                // Main menu music waits for the map, because PlaySound needs the created Map.
                eventManager.MainMenuMapCreated += PlaySound;
            }

            // Unhooks itself so the cover is hidden at most once per load.
            void OnMainMenuMapCreated(Map map)
            {
                eventManager.MainMenuMapCreated -= OnMainMenuMapCreated;

                if (canHideTransitionCover)
                {
                    HideTransitionCover();
                }
            }
        }

        /// <summary>
        /// Unhooks itself first, so music starts only for the first map created after each main
        /// menu load.
        /// </summary>
        private void PlaySound(Map map)
        {
            EventManager eventManager = GetGlobalComponent<EventManager>();
            eventManager.MainMenuMapCreated -= PlaySound;
            map.PlayMenuMusic();
        }

        #region SafeArea
        /// <summary>
        /// Debug toggle for the safe-area overlay. Setting true adds a new SafeArea on each call.
        /// Setting false removes one child found by the name "safeArea" from the debug layer.
        /// </summary>
        private static bool showSafeArea = false;

        [Debug("UI")]
        public static bool ShowSafeArea
        {
            get => showSafeArea;
            set
            {
                showSafeArea = value;
                if (value)
                {
                    SafeArea safeArea = new SafeArea();
                    Layers.DebugLayer.AddChild(safeArea);
                }
                else
                {
                    SafeArea safeArea = Layers.DebugLayer.GetChildByName("safeArea") as SafeArea;
                    if (safeArea != null)
                        Layers.DebugLayer.RemoveChild(safeArea);
                }
            }
        }
        #endregion

        /// <summary>
        /// The back key goes only to the top menu, and only if it implements IBackKeyHandler.
        /// Otherwise it is ignored.
        /// </summary>
        private void BackKeyReleased()
        {
            if (MenuStack.Top is IBackKeyHandler handler)
            {
                handler.BackKeyReleased();
            }
        }

        /// <summary>
        /// Fits a 1080 × (1920 − top notch) design area into the viewport using the smaller of the
        /// two ratios, so all of it stays visible. For example, a 1080 × 2340 viewport with an 80
        /// px notch gives 1.0 and 2340/1840 ≈ 1.27, so the scale is 1.0. A 1440 × 1920 viewport
        /// with no notch gives 1.33 and 1.0, so the scale is again 1.0.
        /// </summary>
        void StageResized(object sender, EventArgs e)
        {
            float horizontalScale = Stage.LocalViewportSize.X / 1080f;

            float verticalScale = Stage.LocalViewportSize.Y / (1920f - topNotchSize);

            Stage.ScaleX = Stage.ScaleY = Math.Min(horizontalScale, verticalScale);
        }

        /// <summary>
        /// Reapplies the render scale factor from the current performance options on every resize.
        /// </summary>
        void StageResizedWindows(object sender, EventArgs e)
        {
            GamePerformanceOptionApplier performanceOptionApplier = GetGlobalComponent<GamePerformanceOptionApplier>();
            PlatformInfo.SetRenderScaleFactor(performanceOptionApplier.RenderScaleFactor);

        }

        /// <summary>
        /// Delegates to the MenuManager system and does nothing if that system is absent.
        /// </summary>
        public void ShowCannotGoBack()
        {
            GameApplication.Instance.GetSystem<MenuManager>()?.ShowCannotGoBack();
        }

        /// <summary>
        /// Teardown mirroring the two setup phases. Layers are killed before the MenuStack is
        /// cleared and destroyed. The AddedToStage handler was already unhooked, so adding this
        /// root again would not rerun setup.
        /// </summary>
        void Root_RemovedFromStage(object sender, EventArgs e)
        {
            UnsubscribeGameEvents();
            Stage.StageResized -= StageResized;
            Stage.StageResized -= StageResizedWindows;
            GetGlobalComponent<InputHandler>().OnBackKeyReleased -= BackKeyReleased;

            LevelManager levelManager = GetGlobalComponent<LevelManager>();
            levelManager.SceneLoading -= SceneLoading;
            levelManager.SceneLoaded -= SceneLoaded;

            LeaderboardComponent leaderboardComponent = GetGlobalComponent<LeaderboardComponent>();
            leaderboardComponent.EventReactor.OnStarted -= QueryStarted;
            leaderboardComponent.EventReactor.OnEnded -= QueryEnded;

            Layers.Kill();

            MenuStack.Clear();
            MenuStack.Destroy();

            IngameLoading.Reset();

            MenuStack.StackChanged -= MenuStackChanged;

            GameApplication.Instance.GetSystem<CaptainPlanet>().OnRedirectFromPopup -= HandlePopupRedirection;
            GameApplication.Instance.GetSystem<IAPManager>().OnIapRefreshed -= Root_OnIapRefreshed;
        }

        /// <summary>
        /// On every stack change, records the menu names as a crash-report key, for example
        /// "Splash, MainMenu, PopupGeneric".
        /// </summary>
        private void MenuStackChanged(object sender, MenuEventArgs e)
        {
            FirebaseCrashlytics.Instance.SetCustomKey("Stack Elements", GetStackContentString());
        }

        private string GetStackContentString()
        {
            return string.Join(", ", MenuStack.Select((Menu x) => x.Name));
        }

        /// <summary>
        /// Every EventManager hook here has a matching removal in UnsubscribeGameEvents, and the
        /// two lists must stay in step. Without an EventManager those hooks are skipped, but the
        /// app focus, audio device and pause hooks are still made.
        /// </summary>
        private void SubscribeGameEvents()
        {
            var eManager = GetGlobalComponent<EventManager>();
            if (eManager != null)
            {
                eManager.OnLevelFinished += ShowLoseScene;
                eManager.OnLevelEndSequenceFinished += ShowWinScene;

                // Removal uses the handler taken from FlyerFactory.Instance at that time, so it
                // only detaches if the same factory instance is still current.
                eManager.CreateFlyer += FlyerFactory.Instance.CreateFlyer;

                eManager.UI_Init += LevelLoaded;
                eManager.UI_GetPosition += FlashTools.GetDisplayObjectPosition;
                eManager.UI_ShowPostFinalLevel += ShowPostFinalLevel;

                eManager.UI_ShowYesNoPopup += ShowYesNoPopup;
                eManager.UI_ShowOKPopup += ShowOKPopup;
                eManager.UI_ShowRetryPopup += ShowRetryPopup;
                eManager.UI_ShowConnectingPopup += ShowConnectingPopup;
                eManager.UI_ShowTransactionFailed += ShowTransactionFailed;
                eManager.UI_ShowGenericError += ShowGenericError;
                eManager.UI_ShowQuitGamePopup += UI_ShowQuitGamePopup;
                eManager.UI_ShowDLCPopup += ShowDLCPopup;

                eManager.OnOutOfMoves += ShowMovePurchasePopup;

                eManager.OnTransactionFinishedWithResult += IAPControl.OnTransactionFinishedWithResult;
                eManager.UI_ShowIAP += UI_ShowIAP;

                eManager.OnHandleNoInternet += HandleNoInternet;

                eManager.UI_HammerTime += UI_HammerTime;
                eManager.UI_ColumnClearerTime += UI_ColumnClearerTime;
                eManager.UI_RowClearerTime += UI_RowClearerTime;

                eManager.NarrativeTransition += NarrativeTransition;

                eManager.OnGameRestart += GameRestart;

                eManager.TutorialReset += Tutorial.Reset;

                eManager.OnFailsafeShuffleFailed += ShowLevelFailedScreen;

                eManager.OnTLELevelEndFlowStarted += OnTLELevelEndFlowStarted;

                eManager.UI_FillBitmapData += FlashTools.FillBitmapData;
            }

            GameApplication.Instance.AppFocusLost += Instance_AppFocusLost;
            GameApplication.Instance.AudioDeviceChangedCreated += Instance_AudioDeviceChanged;

            var pauseComponent = GetGlobalComponent<PauseComponent>();
            if (pauseComponent != null)
            {
                // Pausing and resuming the game also pauses and resumes the flyers.
                pauseComponent.OnPaused += FlyerFactory.Instance.Paused;
                pauseComponent.OnResumed += FlyerFactory.Instance.Resumed;
            }
        }

        private void UnsubscribeGameEvents()
        {
            var eManager = GetGlobalComponent<EventManager>();
            if (eManager != null)
            {
                eManager.OnLevelFinished -= ShowLoseScene;
                eManager.OnLevelEndSequenceFinished -= ShowWinScene;

                eManager.CreateFlyer -= FlyerFactory.Instance.CreateFlyer;

                eManager.UI_Init -= LevelLoaded;
                eManager.UI_GetPosition -= FlashTools.GetDisplayObjectPosition;
                eManager.UI_ShowPostFinalLevel -= ShowPostFinalLevel;

                eManager.UI_ShowYesNoPopup -= ShowYesNoPopup;
                eManager.UI_ShowOKPopup -= ShowOKPopup;
                eManager.UI_ShowRetryPopup -= ShowRetryPopup;
                eManager.UI_ShowConnectingPopup -= ShowConnectingPopup;
                eManager.UI_ShowTransactionFailed -= ShowTransactionFailed;
                eManager.UI_ShowGenericError -= ShowGenericError;
                eManager.UI_ShowQuitGamePopup -= UI_ShowQuitGamePopup;
                eManager.UI_ShowDLCPopup -= ShowDLCPopup;

                eManager.OnOutOfMoves -= ShowMovePurchasePopup;

                eManager.OnTransactionFinishedWithResult -= IAPControl.OnTransactionFinishedWithResult;
                eManager.UI_ShowIAP -= UI_ShowIAP;

                eManager.OnHandleNoInternet -= HandleNoInternet;

                eManager.UI_HammerTime -= UI_HammerTime;
                eManager.UI_ColumnClearerTime -= UI_ColumnClearerTime;
                eManager.UI_RowClearerTime -= UI_RowClearerTime;

                eManager.NarrativeTransition -= NarrativeTransition;

                eManager.OnGameRestart -= GameRestart;

                eManager.TutorialReset -= Tutorial.Reset;

                eManager.OnFailsafeShuffleFailed -= ShowLevelFailedScreen;

                eManager.OnTLELevelEndFlowStarted -= OnTLELevelEndFlowStarted;

                eManager.UI_FillBitmapData -= FlashTools.FillBitmapData;
            }

            GameApplication.Instance.AppFocusLost -= Instance_AppFocusLost;
            GameApplication.Instance.AudioDeviceChangedCreated -= Instance_AudioDeviceChanged;

            var pauseComponent = GetGlobalComponent<PauseComponent>();
            if (pauseComponent != null)
            {
                pauseComponent.OnPaused -= FlyerFactory.Instance.Paused;
                pauseComponent.OnResumed -= FlyerFactory.Instance.Resumed;
            }

            // Flyers are cleared after unhooking, so no new ones can be created during teardown.
            FlyerFactory.Instance.Clear();
        }

        private void OnTLELevelEndFlowStarted()
        {
           
        }

        /// <summary>
        /// Shows the out-of-moves purchase popup and calls args.OnClose once the popup has left the
        /// stage. The failure sound is added to args.OnLeave before it is copied onto the popup's
        /// OnLeave, because += copies the delegate at that moment. Added later, the sound would not
        /// reach the popup.
        /// </summary>
        private async void ShowMovePurchasePopup(OutOfMovesEventArgs args)
        {
            CharacterData currentCharacter = GetGlobalComponent<CharacterManager>().Character.Data;

            args.OnLeave += () =>
            {
                AudioGlobalActor?.StartAction("m_level_failed");
            };

            OutOfMoves outOfMoves = new OutOfMoves(currentCharacter, args.MovePurchaseCounter);
            outOfMoves.OnBuy += args.OnBuy;
            outOfMoves.OnLeave += args.OnLeave;
            outOfMoves.OnBoosterReminderClosed += args.OnBoosterReminderClosed;

            // Pushing completes before the removal wait starts, so OnClose cannot fire before the
            // popup has been shown.
            await FlashTools.PushScreenWithBlurAsync(outOfMoves);
            await outOfMoves.WhenRemovedFromStage();

            args.OnClose();
        }

        /// <summary>
        /// Shown when the failsafe shuffle fails, pushed with blur.
        /// </summary>
        private async void ShowLevelFailedScreen()
        {
            LevelFailed levelFailedScreen = new LevelFailed();

            await FlashTools.PushScreenWithBlurAsync(levelFailedScreen);
        }

        /// <summary>
        /// The HUD push is posted to the world Context so it runs there instead of inside the event
        /// that reported the load. Flyers are initialised at once.
        /// </summary>
        private void LevelLoaded()
        {
            Stage.World.Context.Post(_ => MenuStack.Push(typeof(IngameHUD)), this);
            FlyerFactory.Instance.Init();
        }

        #region In-game UI
        /// <summary>
        /// Restarts toward the main menu. A profile reload or reset also resets the world Context,
        /// awaits cancelling any Splash, stops running coroutines and delayed components, hides the
        /// top bar and rebuilds the stack as just a fresh Splash before loading. Every other cause
        /// only loads the main menu. The connection check runs in both cases.
        /// </summary>
        internal async void GameRestart(GameRestartEventArgs args)
        {
            FirebaseCrashlytics.Instance.Log("Game is restarting...");

            bool reloadOrReset = args.RestartCause == EventManager.GameRestartCause.ProfileReload || args.RestartCause == EventManager.GameRestartCause.ProfileReset;

            if (reloadOrReset)
            {
                Stage.World.Context.Reset();

                Splash splash = MenuStack.GetMenuByType<Splash>();

                if (splash != null)
                {
                    await splash.Cancel();
                }

                StopComponentsExecutingOnExit();

                Topbar.Instance.Hide(false);

                MenuStack.PopAll();
                MenuStack.Push(typeof(Splash));

                await GetGlobalComponent<LevelManager>().LoadMainMenu();
            }
            else
            {
                await GetGlobalComponent<LevelManager>().LoadMainMenu();
            }

            GetGlobalComponent<EasyOnlineComponent>()?.CheckConnection();
        }

        /// <summary>
        /// Cancels active coroutines, disables active delayed components and clears flyers, so
        /// leftover in-level work does not run during a restart or reload.
        /// </summary>
        private void StopComponentsExecutingOnExit()
        {
            var coroutines = GameApplication.Instance.World.EnumerateActiveComponents<Coroutine>(ComponentGroupOptions.Update);
            coroutines.ForEach(c => c.Cancel(false));

            var delayedComponents = GameApplication.Instance.World.EnumerateActiveComponents<DelayedComponent>(ComponentGroupOptions.Update);
            delayedComponents.ForEach(component => component.Enabled = false);

            FlyerFactory.Instance.Clear();
        }

        private void ShowPostFinalLevel()
        {
            FlashTools.PushScreenWithBlurAsync(new PostFinalLevel()).FireAndForgetTask();
        }

        private void ShowButtonlessPopup(string message)
        {
            PopupGeneric popup = new PopupGeneric(true);
            PushPopup(popup);

            popup.SetText(message);
            popup.ShowCloseButton(false);
        }

        /// <summary>
        /// After a successful IAP refresh, and only while the connection status is one of the four
        /// listed, this starts an asset download without waiting. It then downloads, one at a time,
        /// each distinct missing DLC of the visible IAP items. A DlcException only skips that DLC,
        /// so one failed download does not stop the rest.
        /// </summary>
        async void Root_OnIapRefreshed(bool isRefreshed)
        {
            if (isRefreshed)
            {
                var easyOnlineComponent = GetGlobalComponent<EasyOnlineComponent>();
                if (easyOnlineComponent != null)
                {
                    if (easyOnlineComponent.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE ||
                        easyOnlineComponent.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.FailedPurchaseSyncPossible ||
                        easyOnlineComponent.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.FailedPurchaseManualResolve ||
                        easyOnlineComponent.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.NoBackend) //Only do the check while we are online
                    {
                        var iapManager = GameApplication.Instance.GetSystem<IAPManager>();
                        if (iapManager != null)
                        {
                            MoreAsync.FireAndForgetTask(iapManager.DownloadIrisAssets());

                            var missingDlcs = iapManager.AllVisibleIapItems.SelectMany(i => DlcManager.Instance.GetMissingDlcForIapItem(i)).Distinct();
                            foreach (var dlc in missingDlcs)
                            {
                                try
                                {
                                    await MoreAsync.FireAndHandleTask(DlcManager.Instance.Download(dlc));
                                }
                                catch (DlcManager.DlcException)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows or updates the no-internet popup for a pending request. Input is blocked only when
        /// a new popup is created. The completion becomes true when the popup takes focus or starts
        /// handling the lost connection. If the popup is removed before that, the completion is
        /// cancelled.
        /// </summary>
        private void ShowConnectingPopup(TaskCompletionSource<bool> completion, string message, bool shouldEnableUIAfterRemove = true, bool enableCloseButton = true)
        {
            var noInternetPopup = Instance.MenuStack.GetMenuByType(typeof(PostProgressNoInternet)) as PostProgressNoInternet;
            bool? completitionResult = null;
            if (noInternetPopup == null)
            {
                FlashTools.DisableUiInput(true);

                noInternetPopup = new PostProgressNoInternet(message,
                    "UI.PostProgressNoInternetTitle",
                    enableCloseButton);

                PushPopup(noInternetPopup);
            }
            else
            {
                noInternetPopup.EnableNoInternetPhase(message);
            }

            // Adapter so the handling-started event can reuse the focus handler's completion
            // logic.
            void CompleteWaiting() => noInternetPopup_FocusIn(null, null);

            noInternetPopup.OnBeforeStartedHandlingNoInternet -= CompleteWaiting;
            noInternetPopup.OnBeforeStartedHandlingNoInternet += CompleteWaiting;

            noInternetPopup.FocusIn -= noInternetPopup_FocusIn;
            noInternetPopup.FocusIn += noInternetPopup_FocusIn;

            noInternetPopup.RemovedFromStage -= noInternetPopup_RemovedFromStage;
            noInternetPopup.RemovedFromStage += noInternetPopup_RemovedFromStage;

            // Sets the local result before completing, so the removal handler below knows not to
            // cancel.
            void noInternetPopup_FocusIn(object sender, EventArgs e)
            {
                completitionResult = true;
                completion?.TrySetResult(true);
            }

            // Input is re-enabled on removal only when the caller asked for it, which lets the
            // caller keep UI blocked after the popup closes.
            void noInternetPopup_RemovedFromStage(object sender, EventArgs e)
            {
                if (shouldEnableUIAfterRemove)
                {
                    FlashTools.DisableUiInput(false);
                }

                if (completitionResult == null)
                {
                    completion?.TrySetCanceled();
                }
            }
        }

        /// <summary>
        /// Shows the transaction-failed popup. The completion becomes true when the popup leaves
        /// the stage, and TrySetResult makes any repeated removal harmless.
        /// </summary>
        private void ShowTransactionFailed(TaskCompletionSource<bool> completion, string message, string errorCode)
        {
            bool completitionResult = false;
            TransactionFailed popup = new TransactionFailed(message, errorCode);
            PushPopup(popup);

            popup.RemovedFromStage += (sender, e) =>
            {
                if (!completitionResult)
                {
                    completion?.TrySetResult(true);
                }
            };
        }

        /// <summary>
        /// Shows a generic error popup. The completion becomes true when it leaves the stage.
        /// </summary>
        private void ShowGenericError(TaskCompletionSource<bool> completion, string message)
        {
            bool completitionResult = false;
            GenericError popup = new GenericError(message);
            PushPopup(popup);

            popup.RemovedFromStage += (sender, e) =>
            {
                if (!completitionResult)
                {
                    completion?.TrySetResult(true);
                }
            };
        }

        /// <summary>
        /// Yes/No popup whose completion receives true or false from the tapped button. Each tap is
        /// posted to the world Context and sets the result before removing the popup. That order
        /// matters: the removal handler then sees an answer and does not cancel. A removal without
        /// any answer cancels the completion.
        /// </summary>
        private void ShowYesNoPopup(TaskCompletionSource<bool> completion, string message)
        {
            bool? completitionResult = null;
            PopupGeneric popup = new PopupGeneric(true);
            PushPopup(popup);

            var buttons = new[]
            {
                new UIButtonDescriptor("btnNo" , "UI.No", (sender, touchEvent) =>
                {
                    Stage.World.Context.Post(_ =>
                    {
                        completitionResult = false;
                        MenuStack.Remove(popup);
                        completion?.TrySetResult(completitionResult.Value);
                    }, null);
                }, UIButtonDescriptor.ColorType.RED),
                new UIButtonDescriptor("btnYes", "UI.Yes", (sender, touchEvent) =>
                {
                    Stage.World.Context.Post(_ =>
                    {
                        completitionResult = true;
                        MenuStack.Remove(popup);
                        completion?.TrySetResult(completitionResult.Value);
                    }, null);
                })
            };

            popup.AddButtons(buttons);
            popup.BackKeyHandlerIdx = 1;

            popup.SetText(message);
            popup.ShowCloseButton(false);

            popup.RemovedFromStage += (sender, e) =>
            {
                if (completitionResult == null)
                {
                    completion?.TrySetCanceled();
                }
            };
        }

        /// <summary>
        /// Single-button popup. An empty or null labelOverride falls back to "UI.OK". The tap sets
        /// the result before removal and then completes with true. Any other removal cancels.
        /// </summary>
        private void ShowOKPopup(TaskCompletionSource<bool> completion, string message, bool accBackKey = true, string labelOverride = null)
        {
            bool completitionResult = false;
            PopupGeneric popup = new PopupGeneric(false, accBackKey);
            PushPopup(popup);

            string buttonLabel = String.IsNullOrEmpty(labelOverride) ? "UI.OK" : labelOverride;

            var buttons = new[]
            {
                new UIButtonDescriptor("btnOK" , buttonLabel, (sender, touchEvent) =>
                {
                    Stage.World.Context.Post(_ =>
                    {
                        completitionResult = true;
                        MenuStack.Remove(popup);
                        completion?.TrySetResult(completitionResult);
                    }, null);
                })
            };

            popup.AddButtons(buttons);

            popup.SetText(message);
            popup.ShowCloseButton(false);

            popup.RemovedFromStage += (sender, e) =>
            {
                if (!completitionResult)
                {
                    completion?.TrySetCanceled();
                }
            };
        }

        /// <summary>
        /// Retry popup. Retry completes true. The close button sets the flag and completes with
        /// false (the negated flag), so the later removal does not cancel. A removal by any other
        /// route cancels. Buttons and handlers are wired before PushPopup.
        /// </summary>
        private void ShowRetryPopup(TaskCompletionSource<bool> completion, string message, bool accBackKey = true)
        {
            bool completitionResult = false;
            PopupGeneric popup = new PopupGeneric(false, accBackKey);

            var buttons = new[]
            {
                new UIButtonDescriptor("btnRetry" , "UI.Retry", (sender, touchEvent) =>
                {
                    Stage.World.Context.Post(_ =>
                    {
                        completitionResult = true;
                        MenuStack.Remove(popup);
                        completion?.TrySetResult(completitionResult);
                    }, null);
                })
            };

            popup.AddButtons(buttons);
            popup.SetText(message);

            popup.btnClose.TouchTap += (sender, e) =>
            {
                completitionResult = true;
                completion?.TrySetResult(!completitionResult);
            };

            PushPopup(popup);
            popup.RemovedFromStage += (sender, e) =>
            {
                if (!completitionResult)
                {
                    completion?.TrySetCanceled();
                }
            };
        }

        /// <summary>
        /// Splits the message on '|'. Exactly two parts go to the WelcomeScreen separately;
        /// otherwise the whole message is passed with an empty second string. For example, "A|B"
        /// gives ("A", "B") and "A|B|C" gives ("A|B|C", "").
        /// </summary>
        public void UI_ShowAnnouncementPopup(string message)
        {
            string[] contents = message.Split('|');

            if (contents.Length == 2)
                PushPopup(new WelcomeScreen(contents[0], contents[1]));
            else
                PushPopup(new WelcomeScreen(message, string.Empty));
        }

        /// <summary>
        /// Same '|' split as the announcement popup, with the rewards passed along to the
        /// Compensation popup.
        /// </summary>
        public void UI_ShowCompensationPopup(List<QuantifiedReward> rewards, string message)
        {
            string[] contents = message.Split('|');

            if (contents.Length == 2)
                PushPopup(new Compensation(rewards, contents[0], contents[1]));
            else
                PushPopup(new Compensation(rewards, message, string.Empty));
        }

        /// <summary>
        /// Pushed directly onto the stack, bypassing PushPopup's priority handling and blur.
        /// </summary>
        private void UI_ShowQuitGamePopup()
        {
            MenuStack.Push(new QuitGame());
        }

        private void ShowDLCPopup(IEnumerable<Installation> installations)
        {
            FlashTools.PushScreenWithBlurAsync(new DownloadContent(installations)).FireAndForgetTask();
        }

        /// <summary>
        /// Opens the currency store when it may be entered from anywhere; otherwise it shows a
        /// centred out-of-currency floating text and completes false. With a positive missingAmount
        /// a negative sound plays, and under the currency-purchase restriction NotEnoughCoins must
        /// return true first, or the completion becomes false. The IAP screen then owns the
        /// completion.
        /// </summary>
        private async void UI_ShowIAP(TaskCompletionSource<bool> completion, long missingAmount)
        {
            if (IAPEntrance.CanEnterFromAnywhere())
            {
                if (missingAmount > 0)
                {
                    AudioGlobalActor?.StartAction("sfx_ui_negative");

                    if (GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.LimitCurrencyPurchase))
                    {
                        // Asynchronous continuations keep the code after the await from running
                        // inline inside whatever sets the popup's result.
                        TaskCompletionSource<bool> popupResult = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                        FlashTools.PushScreenWithBlurAsync(new NotEnoughCoins(popupResult)).FireAndForgetTask();

                        var result = await popupResult.Task;
                        if (!result)
                        {
                            completion?.TrySetResult(false);
                            return;
                        }
                    }
                }

                FlashTools.PushScreenWithBlurAsync(new IAP(completion, missingAmount)).FireAndForgetTask();
            }
            else
            {
                string outOfCurrencyText = Localization.FormatString("UI.OutOfCurrency");
                Ixtarex.Engine.Vector2 center = Stage.LocalViewport.Size * 0.5f;
                ShowFloatingText(center, outOfCurrencyText);
                completion?.TrySetResult(false);
            }
        }

        /// <summary>
        /// Maps the no-internet handler's two outcomes to true and false on the completion, if one
        /// was given.
        /// </summary>
        private async void HandleNoInternet(TaskCompletionSource<bool> source)
        {
            await NoInternetHandler.HandleNoInternet(() => source?.TrySetResult(true), () => source?.TrySetResult(false));
        }

        /// <summary>
        /// Closes the hammer helper popup when the event manager signals the hammer is in use. The
        /// column and row handlers below do the same for their helpers.
        /// </summary>
        private void UI_HammerTime()
        {
            MenuStack.Remove(typeof(HammerHelper));
        }

        private void UI_ColumnClearerTime()
        {
            MenuStack.Remove(typeof(ColumnClearerHelper));
        }

        private void UI_RowClearerTime()
        {
            MenuStack.Remove(typeof(RowClearerHelper));
        }

        /// <summary>
        /// Only a successful level that is not of type LittleDataConflict gets the LevelCompleted
        /// popup.
        /// </summary>
        private void ShowWinScene(object sender, LevelFinishedEventArgs args)
        {
            if (args.Success && args.LevelInfo.Type != LevelType.LittleDataConflict)
            {
                LevelCompleted popup = new LevelCompleted(args.Rewards, args.LevelInfo.Type);

                MenuStack.Push(popup);
            }
        }

        /// <summary>
        /// A failed level is restarted through ReloadLevel rather than showing a separate lose
        /// screen.
        /// </summary>
        private void ShowLoseScene(object sender, LevelFinishedEventArgs args)
        {
            if (!args.Success)
            {
                ReloadLevel(args.BoosterReminderEventArgs);
            }
        }

        /// <summary>
        /// Reloads after a failure unless the data conflict check demands a restart. With no
        /// current level path, the level is treated as an endless event: OnLevelClosed fires and a
        /// restart returns to the main menu. Otherwise the level reloads with two scoped
        /// subscriptions, which the using blocks dispose after the await, so they affect only this
        /// reload.
        /// </summary>
        private async void ReloadLevel(BoosterReminderEventArgs boosterReminderEventArgs)
        {
            if (DataConflictRequiresRestart())
            {
                return;
            }

            if (Stage.World.CurrentLevelPath == null)
            {
                GetGlobalComponent<EventManager>().OnLevelClosed?.Invoke();
                GameRestartEventArgs args = new GameRestartEventArgs
                {
                    RestartCause = EventManager.GameRestartCause.EndlessEvent
                };
                GameRestart(args);
            }
            else
            {
                LevelManager levelManager = GetGlobalComponent<LevelManager>();

                using (levelManager.WheneSceneLoadingFinished.Subscribe(e =>
                    {
                        // When loading finishes, leftover work is stopped and the HUD and
                        // everything above it are popped, so the reloaded level can push its own
                        // HUD.
                        StopComponentsExecutingOnExit();

                        if (e.LevelInfo != null)
                        {
                            // An index of -1 means no IngameHUD is in the stack, so nothing is
                            // popped.
                            if (MenuStack.GetMenuIndexInStack(typeof(IngameHUD)) != -1)
                            {
                                MenuStack.PopAllAbove(typeof(IngameHUD));
                                MenuStack.Pop();
                            }
                        }
                    }))
                {
                    using (levelManager.WheneSceneLoaded.Subscribe(e =>
                        {
                            // Marks the fresh GameLogic as a retry and hands over the booster
                            // reminder data from the failed attempt.
                            if (e.LevelInfo != null && GameLogic != null)
                            {
                                GameLogic.Retrying = true;
                                GameLogic.BoosterReminderEventArgs = boosterReminderEventArgs;
                            }
                        }))
                    {
                        await levelManager.ReloadLevel();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the data conflict command with fresh parameters and returns its RequiresRestart
        /// flag. The flag is read whether or not TryExecute ran.
        /// </summary>
        private bool DataConflictRequiresRestart()
        {
            HandleDataConflictCommand.DataConflictParameters parameters = new HandleDataConflictCommand.DataConflictParameters();
            new HandleDataConflictCommand().TryExecute(parameters);

            return parameters.RequiresRestart;
        }
        #endregion

        #endregion
        #region Cross Native
        /// <summary>
        /// Losing app focus clears the current UIButton tracked by UIButton.
        /// </summary>
        void Instance_AppFocusLost()
        {
            UIButton.ResetCurrentButton();
        }

        /// <summary>
        /// Only on Win32 does an audio device change reset the sound driver.
        /// </summary>
        void Instance_AudioDeviceChanged()
        {
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32)
            {
                VoxSoundSystemFramework.ResetDriver();
            }
        }
        #endregion

        #region Menus Stack handling
        /// <summary>
        /// Maps each menu type to the layer it is shown on. IngameLoading goes on the top layer,
        /// full screens on the screen layer, popups on the popup layer, and stacked notices on the
        /// popup stack layer. Layers.Init must have run first.
        /// </summary>
        private void RegisterMenus()
        {
            MenuStack.RegisterMenuType(typeof(IngameLoading), Layers.TopLayer);

            MenuStack.RegisterMenuType(typeof(Splash), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(LanguageSelector), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(AgeGate), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(MainMenu), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(AlbumScreen), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(IngameHUD), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(LevelSelector), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(LevelIntro), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(Narrative), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(InventoryScreen), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(Intro), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(DailyLogin), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(LotteryWheel), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(CharacterDetails), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(BattlePass), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(EventMain), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(ProgressEventScreen), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(Leaderboard), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(TransactionFailed), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(ContentEnd), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(AvatarSetup), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(CharacterWithButtonsScreen), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(TenLevelChallengeEventMain), Layers.ScreenLayer);
            MenuStack.RegisterMenuType(typeof(DegradingWinStreakEventMain), Layers.ScreenLayer);

            MenuStack.RegisterMenuType(typeof(LevelFailed), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PopupGeneric), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PauseMenu), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(OutOfMoves), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(OutOfActionPoints), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(OutOfLives), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(RateGame), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(LevelCompleted), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(BuyBooster), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(BuySkill), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(HammerHelper), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(SkillChargeHelper), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(RowClearerHelper), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(ColumnClearerHelper), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(BoardRearrangeHelper), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PhotoConfirmation), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(IAP), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(StoriesQuests), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(POICustomization), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(Options), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(Screens.AccountConflict), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PostFinalLevel), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(QuitLevel), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(WhatsNew), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(Credits), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(DownloadContent), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(QuitGame), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(POIUnlockInfoPopup), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PurchaseSummary), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(ScrollableFullscreenText), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(ParentInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(Offers), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(Notifications), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(GetCharacter), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(GetReward), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PhotoWall), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(SoftTutorial), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(DownloadContentList), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(WinStreakEventInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PiggyBank), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PiggyBankInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(BuyBoosterReminder), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(BuyBattlePass), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(EventInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(EventStatus), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(BattlePassInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(AvailableActionPointReached), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(AvailableActionPointReachedDynamic), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PostProgressThatsIt), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PostProgressNewLevels), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(PostProgressNoInternet), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(UnlockPhoto), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(CollectionEventInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(MilestoneEventInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(MilestoneEventMap), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(LeaderboardInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(BattlePassProgressionEventInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(LeaderboardDataWaiter), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(VillainPassInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(NotificationOptions), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(TenLevelChallengeEventInfo), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(FontDownload), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(TenLevelChallengeOutOfTries), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(GenericError), Layers.PopupLayer);
            MenuStack.RegisterMenuType(typeof(GetAvatar), Layers.PopupLayer);

            MenuStack.RegisterMenuType(typeof(PopupGeneric), Layers.PopupStackLayer);
            MenuStack.RegisterMenuType(typeof(WelcomeScreen), Layers.PopupStackLayer);
            MenuStack.RegisterMenuType(typeof(Ban), Layers.PopupStackLayer);
            MenuStack.RegisterMenuType(typeof(Compensation), Layers.PopupStackLayer);
            MenuStack.RegisterMenuType(typeof(NotEnoughCoins), Layers.PopupStackLayer);
        }
        #endregion

        #region CaptainPlanet handling

        /// <summary>
        /// Handles popup redirections. "iap" matches in any letter case and opens the store through
        /// the world Context with no completion and zero missing amount, which skips the negative
        /// sound and the restriction check. "PrivacyPolicy" must match exactly and opens that page
        /// in the in-game browser. Other actions are ignored.
        /// </summary>
        private void HandlePopupRedirection(string action)
        {
            if (action?.ToLower() == "iap")
            {
                Stage.World.Context.Post(_ => UI_ShowIAP(null, 0), this);
            }
            else if (action == "PrivacyPolicy")
            {
                Stage.World.Context.Post(x =>
                {
                    GameApplication.Instance.GetSystem<CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.PrivacyPolicy);
                }, null);
            }
        }
        #endregion
    }
#pragma warning restore CS0169
}
