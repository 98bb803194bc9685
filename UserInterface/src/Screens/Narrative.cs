/*
 * Runs a narrative sequence as a menu, one step at a time, on top of the campaign map. When added
 * to the stage it subscribes to EventManager events, sets up its buttons and either starts a
 * cinematic transition or applies the current step. ApplyCurrentStep hands each step to
 * SwitchStep, which shows a speech, thought or action-prompt bubble, a photo shoot, an animation,
 * a region unlock, a cinematic or a fade transition. Each of these paths calls
 * ToNextNarrativeStep, which advances NarrativeMode, saves and calls ApplyCurrentStep again, until
 * no step is left and Close pops the menu. The TouchTap subscription to NarrativeTap, the cover
 * sprite and the speechBubble field are the shared state that these methods add, remove and check
 * as they go.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Game.DataTables;
using Game.Narrative;
using Game.SideProgress;
using Game.Store;
using Game.Tutorials;
using Game.Utils;
using UserInterface.MovieClips;
using UserInterface.Buttons;
using UserInterface.Components;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Time = Ixtarex.Engine.Time;
using Game.Scripts.Events;
using Game.Scripts;

namespace UserInterface.Screens
{
    /// <summary>
    /// Stays on the menu stack for the whole narrative: HandleClose removes it by popping
    /// MenuStack, and OnRemovedFromStack then disables the NarrativeMode component.
    /// </summary>
    public class Narrative : UIMenu
    {
        /// <summary>
        /// Tail placement for NarrativeBubble. SwitchStep maps CharacterSlot Left and Right to left
        /// and right for speech bubbles and action prompts, and to the _think variants for thought
        /// bubbles. Any other slot maps to none, which shows no character and slides in from x
        /// offset 0.
        /// </summary>
        public enum BubbleArrowPosition
        {
            left,
            left_think,
            right,
            right_think,
            none
        }

        /// <summary>
        /// When true, the next ShowSpeechBubble slides the bubble in and clears this flag. It is
        /// set by InitUI, by SwitchStep for action prompts or when the speaker slot changes, and by
        /// ShowAnimationMode, so the bubble after an animation slides in again.
        /// </summary>
        private bool shouldAnimateBubble = false;

        public UIButton btnClose;

        public TopbarSlotStar topbarStar;
        public NarrativeBubble speechBubble;
        public ButtonNarrativeSkip btnSkip;
        /// <summary>
        /// Full-screen cover created by AddCover at child index 0, under the bubble and buttons;
        /// RemoveCover removes it and clears the field.
        /// </summary>
        private Sprite cover;

        /// <summary>
        /// POI handed back by the cinematic transition callback; its mesh object is re-enabled in
        /// photo mode and when the screen closes.
        /// </summary>
        private Poi poi = null;
        /// <summary>
        /// Last POI reported by OnPoiChanged. It is flashed later, when the poof effect starts.
        /// </summary>
        private Poi poiToFlash = null;

        /// <summary>
        /// Delayed auto-advance started by ShowAnimationMode. ToNextNarrativeStep kills it, so an
        /// early tap and the timer do not both advance the step.
        /// </summary>
        private Tween autoStepTween = null;

        /// <summary>
        /// Slot of the last speech bubble or action prompt. Thought bubbles do not update it.
        /// </summary>
        private CharacterSlot previousCharacterSlot;

        /// <summary>
        /// The global components below are looked up again on every access; none is cached.
        /// </summary>
        private NarrativeMode narrativeMode => Root.GetGlobalComponent<NarrativeMode>();

        private Map map => Root.GetGlobalComponent<MainMenuLogic>().Map;

        private CinematicNarrative cinematicNarrative => Root.GetGlobalComponent<CinematicNarrative>();

        private CameraBrain cameraBrain => Root.GetGlobalComponent<MainMenuLogic>().CameraBrain;

        /// <summary>
        /// Input is re-enabled whenever this menu regains focus.
        /// </summary>
        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            FlashTools.DisableUiInput(false);
        }

        /// <summary>
        /// Both handlers are removed again in OnRemovedFromStage. InitUI runs first because the
        /// step paths started by InitNarrative use btnSkip and topbarStar, and they expect the
        /// hidden state that InitUI sets.
        /// </summary>
        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            Root.GetGlobalComponent<EventManager>().OnPoofEffectStared += OnPoofEffectPlaying;
            Root.GetGlobalComponent<EventManager>().OnPoiChanged += OnPoiChanged;
            InitUI();
            InitNarrative();

            FlashTools.DisableUiInput(false);
        }

        private void InitNarrative()
        {
            // When the narrative opens on a cinematic step, it is stepped past before the starting
            // path is chosen.
            if (narrativeMode.CurrentStep.Type == NarrativeStepType.CinematicStep)
            {
                narrativeMode.ToNextStep();
            }

            // A step with a Clip, while no cinematic is running, starts through
            // HandleCinematicTransition, whose callback calls ApplyCurrentStep once the cinematic
            // is in place. Any other step is applied at once.
            if (!cinematicNarrative.IsCinematicActive() && !string.IsNullOrEmpty(narrativeMode.CurrentStep.Clip))
            {
                HandleCinematicTransition();
            }
            else
            {
                ApplyCurrentStep();
            }
        }

        private void InitUI()
        {
            // The shared top bar is hidden. topbarStar is this screen's own star counter, placed
            // over the top bar's star so that the action-point count can animate here.
            Topbar.Instance.Hide();
            // The screen starts with mouse input off; ToNextNarrativeStep turns MouseEnabled and
            // MouseChildren back on.
            MouseEnabled = false;
            shouldAnimateBubble = true;

            btnClose.Anchor(HorizontalAnchor.RIGHT, 0f);

            // Sits 32 units below the notch. X is the top bar star's X converted from Topbar's
            // local space into this screen's space, so the two line up; OnResize repeats this
            // calculation.
            topbarStar.Y = 32f + Root.topNotchSize;
            topbarStar.X = FlashTools.LocalToOtherLocal(Topbar.Instance, this, new Vector2(Topbar.Instance.topbarStar.X, 0f)).X;

            btnSkip.LabelID = "UI.Skip";
            btnSkip.Anchor(HorizontalAnchor.LEFT, 16f);
            // Top-aligned with the star counter. The button stays hidden until SwitchStep shows it
            // for bubble steps.
            btnSkip.Anchor(VerticalAnchor.TOP, topbarStar.GetBounds(this).Top);
            btnSkip.Visible = false;
            btnSkip.TouchTap += BtnSkip_TouchTap;

            // Puts the bubble, cover, star counter and close button into their hidden state before
            // any step is shown.
            HideSpeechBubble();
        }

        /// <summary>
        /// Only records the POI; OnPoofEffectPlaying does the flashing.
        /// </summary>
        private void OnPoiChanged(Poi poi)
        {
            poiToFlash = poi;
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            Root.GetGlobalComponent<EventManager>().OnPoofEffectStared -= OnPoofEffectPlaying;
            Root.GetGlobalComponent<EventManager>().OnPoiChanged -= OnPoiChanged;
        }

        /// <summary>
        /// Flashes the last changed POI when a poof effect starts. While a cinematic is active and
        /// the default POI is hidden, the flash targets a child of the cinematic building object;
        /// otherwise it targets the POI's own mesh object. Nothing happens when no POI change has
        /// been recorded.
        /// </summary>
        private void OnPoofEffectPlaying()
        {
            if (poiToFlash != null)
            {
                if (cinematicNarrative.IsCinematicActive() && narrativeMode.IsDefaultPOIHidden())
                {
                    var buildingObject = cinematicNarrative.GetCinematicBuildingObject();
                    if (buildingObject == null)
                    {
                        return;
                    }
                    // Looks for the child whose Name matches the POI's CurrentPoiMesh;
                    // SingleOrDefault throws if more than one child has that name.
                    var targetChild = buildingObject.Children.Where(c => c.Name == poiToFlash.CurrentPoiMesh).SingleOrDefault();
                    if (targetChild == null)
                    {
                        // Get the first enabled PoiMesh, skip the first enabled one, get the first after that
                        targetChild = buildingObject.Children
                            .SkipWhile(c => !c.Enabled)
                            .Skip(1)
                            .FirstOrDefault();
                        // For children [disabled, enabled, X], X is chosen whether or not X is
                        // enabled. For [disabled, enabled], or when no child is enabled, the
                        // result is null and nothing is flashed.
                        if (targetChild == null)
                        {
                            return;
                        }
                    }

                    // Both branches use the same flash: the cinematic's flash duration, zero
                    // delay, the fromColor to toColor range and the shared falloff function.
                    targetChild
                        .FlashEffect(cinematicNarrative.FlashEffectTime, Time.Zero, Colors.fromColor, Colors.toColor, falloffFunc: CinematicNarrative.FlashEffectFunc);

                }
                else
                {
                    poiToFlash.CurrentPoiMeshObject.FlashEffect(cinematicNarrative.FlashEffectTime, Time.Zero,
                    Colors.fromColor, Colors.toColor, falloffFunc: CinematicNarrative.FlashEffectFunc);
                }
            }
        }

        /// <summary>
        /// Stopping propagation keeps the screen's own TouchTap handler (NarrativeTap) from also
        /// firing for this tap. NarrativeTapBefore shows the DLC popup but cannot stop its caller,
        /// so the install check is repeated here. The skip then advances with skipToActionPrompt
        /// set to true.
        /// </summary>
        private void BtnSkip_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            touchEvent.StopImmediatePropaggation();

            NarrativeTapBefore();
            if (!DlcManager.Instance.IsTemplateInstalled(narrativeMode.GetNextStepMesh(), out _))
            {
                return;
            }
            ToNextNarrativeStep(true);
        }

        /// <summary>
        /// Popping this menu also turns the NarrativeMode component off.
        /// </summary>
        public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnRemovedFromStack(actionArgs);
            if (narrativeMode != null)
            {
                narrativeMode.Enabled = false;
            }
        }

        /// <summary>
        /// Recomputes the star counter's placement, as InitUI does, and recentres any visible
        /// bubble at half the viewport width.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            topbarStar.Y = 32f + Root.topNotchSize;
            topbarStar.X = FlashTools.LocalToOtherLocal(Topbar.Instance, this, new Vector2(Topbar.Instance.topbarStar.X, 0f)).X;

            if (speechBubble != null)
            {
                speechBubble.X = Root.Instance.Stage.LocalViewportSize.X / 2;
            }
        }

        /// <summary>
        /// Central dispatch, run after every advance. A null step closes the screen. A step with a
        /// Clip and no active cinematic starts the transition, which calls back here. Otherwise, a
        /// step with a Clip plays the idle clip while the step is shown.
        /// </summary>
        private void ApplyCurrentStep()
        {
            if (narrativeMode.CurrentStep == null)
            {
                Close();
            }
            else if (!cinematicNarrative.IsCinematicActive() && !string.IsNullOrEmpty(narrativeMode.CurrentStep.Clip))
            {
                HandleCinematicTransition();
            }
            else
            {
                if (!string.IsNullOrEmpty(narrativeMode.CurrentStep.Clip))
                {
                    cinematicNarrative.PlayIdleClip();
                }

                SwitchStep();
            }
        }

        /// <summary>
        /// The skip button shows only for speech and thought bubbles, and only when no tutorial is
        /// running.
        /// </summary>
        private void SwitchStep()
        {
            var tutorial = Root.Instance.TutorialManager.CurrentTutorial;
            btnSkip.Visible = (narrativeMode.CurrentStep.Type == NarrativeStepType.SpeechBubble || narrativeMode.CurrentStep.Type == NarrativeStepType.ThoughtBubble)
                && tutorial == null;

            switch (narrativeMode.CurrentStep.Type)
            {
                case NarrativeStepType.SpeechBubble:
                case NarrativeStepType.ActionPrompt:
                    // Action prompts always slide in. Speech bubbles slide in only when the
                    // speaker's slot changes: for slots Left, Left, Right, the first slides (flag
                    // set by InitUI), the second does not and the third does.
                    if (narrativeMode.CurrentStep.Type == NarrativeStepType.ActionPrompt
                        || previousCharacterSlot != narrativeMode.CurrentStep.CharacterSlot)
                    {
                        shouldAnimateBubble = true;
                    }

                    previousCharacterSlot = narrativeMode.CurrentStep.CharacterSlot;
                    switch (narrativeMode.CurrentStep.CharacterSlot)
                    {
                        case CharacterSlot.Left:
                            ShowSpeechBubble(narrativeMode.CurrentStep, BubbleArrowPosition.left);
                            break;
                        case CharacterSlot.Right:
                            ShowSpeechBubble(narrativeMode.CurrentStep, BubbleArrowPosition.right);
                            break;
                        default:
                            ShowSpeechBubble(narrativeMode.CurrentStep, BubbleArrowPosition.none);
                            break;
                    }

                    break;
                // Thought bubbles never set shouldAnimateBubble; they slide in only if an earlier
                // step left the flag set.
                case NarrativeStepType.ThoughtBubble:
                    switch (narrativeMode.CurrentStep.CharacterSlot)
                    {
                        case CharacterSlot.Left:
                            ShowSpeechBubble(narrativeMode.CurrentStep, BubbleArrowPosition.left_think);
                            break;
                        case CharacterSlot.Right:
                            ShowSpeechBubble(narrativeMode.CurrentStep, BubbleArrowPosition.right_think);
                            break;
                        default:
                            ShowSpeechBubble(narrativeMode.CurrentStep, BubbleArrowPosition.none);
                            break;
                    }

                    break;
                case NarrativeStepType.PhotoShoot:
                case NarrativeStepType.TLEPhotoShoot:
                    ShowPhotoMode();
                    break;
                case NarrativeStepType.Animation:
                    ShowAnimationMode();
                    break;
                case NarrativeStepType.UnlockRegion:
                    ShowUnlockMode();
                    break;
                case NarrativeStepType.CinematicStep:
                {
                    // With the static SkipCinematic flag set, NarrativeMode moves to the next mesh
                    // and the step advances at once. Without it, the step advances at once when no
                    // cinematic is running; otherwise it advances through HandleCinematic's
                    // completion callback.
                    if (NarrativeMode.SkipCinematic)
                    {
                        narrativeMode.ToNextMesh();
                        ToNextNarrativeStep();
                    }
                    else
                    {
                        if (!cinematicNarrative.IsCinematicActive())
                        {
                            ToNextNarrativeStep();
                        }
                        else
                        {
                            cinematicNarrative.HandleCinematic(() => ToNextNarrativeStep());
                        }
                    }
                    
                    break;
                }
                case NarrativeStepType.Transition:
                    Transition();
                    break;
                default:
                    // A step type with no case here throws, so every NarrativeStepType value needs
                    // a branch.
                    throw new NotSupportedException($"Unknown {nameof(NarrativeStepType)}: {narrativeMode.CurrentStep.Type}!");
            }
        }

        /// <summary>
        /// Once the fade-in completes, the step advances, which shows the next step through
        /// ApplyCurrentStep, and only then does the camera switch to the TLE camera.
        /// </summary>
        private void Transition()
        {
            var transition = cinematicNarrative.CreateTransition();
            transition.OnFadeInComplete += () =>
            {
                ToNextNarrativeStep();
                Root.GetGlobalComponent<SideProgressNarrative>().SwitchToTLECamera();
            };
            transition.StartTransition();

        }

        /// <summary>
        /// Subscribed only while an action prompt's close button is shown; HideSpeechBubble and
        /// Close remove it.
        /// </summary>
        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        /// <summary>
        /// Tapping Choose without enough action points opens the OutOfActionPoints screen with a
        /// blur, without awaiting it; the bubble stays in place.
        /// </summary>
        private void TapDisabledButton(object sender, TouchEventArgs touchEvent)
        {
            MoreAsync.FireAndForgetTask(FlashTools.PushScreenWithBlurAsync(new OutOfActionPoints(false)));
        }

        /// <summary>
        /// Shifts the stage bounds by 10 on each axis before building the cover; bounds at (0,0)
        /// become (10,10) with the same size. Index 0 keeps the cover behind the bubble and
        /// buttons.
        /// </summary>
        private void AddCover()
        {
            var bounds = Root.Instance.Stage.LocalBounds;
            bounds.X += 10;
            bounds.Y += 10;
            cover = FlashTools.CreateCover(bounds);
            base.AddChildAt(cover, 0);
        }

        private void RemoveCover()
        {
            base.RemoveChild(cover);
            cover = null;
        }

        /// <summary>
        /// Builds the localization prefix from where the narrative's POI sits. A POI found at index
        /// 2 of Campaign.Locations gives "Island3Narrative". One found only in an event location
        /// with Id "Beach" gives "BeachNarrative". One found in neither (index -1, clamped to 0)
        /// gives "Island1Narrative". Text keys are the prefix plus "." plus the step Id; the
        /// speaker key is "Characters." plus Speaker.
        /// </summary>
        public void ShowSpeechBubble(NarrativeStep narrativeStep, BubbleArrowPosition bubbleArrowPosition)
        {
            var narrativeId = Root.GetGlobalComponent<NarrativeMode>().NarrativeId;
            var poi = Root.GetGlobalComponent<MainMenuLogic>().Map.FindPoiByNarrative(narrativeId);
            // poi may be null; the ?. then compares each entry against null instead of throwing.
            var tleIndex = Root.GetGlobalComponent<Campaign>().Locations.FindIndex(l => l.Pois.Any(p => p.POI == poi?.POIData.POI));
            string totemIslandNarrativePrefix;
            if (tleIndex < 0)
            {
                var tle = Root.GetGlobalComponent<Campaign>().EventLocations.Where(l => l.Pois.Any(p => p.POI == poi?.POIData.POI)).FirstOrDefault();
                if (tle == null)
                {
                    var i = Math.Max(0, tleIndex);
                    totemIslandNarrativePrefix = $"Island{i+1}Narrative";
                }
                else
                {
                    totemIslandNarrativePrefix = $"{tle.Id}Narrative";
                }
            }
            else
            {
                var i = Math.Max(0, tleIndex);
                totemIslandNarrativePrefix = $"Island{i + 1}Narrative";
            }
            // For any step except an action prompt, a tap anywhere on the screen advances, and the
            // bubble sits 16 units above the bottom.
            if (narrativeStep.Type != NarrativeStepType.ActionPrompt)
            {
                TouchTap += NarrativeTap;

                speechBubble = new NarrativeBubble(bubbleArrowPosition,
                    $"{nameof(Game.Characters)}.{narrativeStep.Speaker}",
                    $"{totemIslandNarrativePrefix}.{narrativeStep.Id}");
                speechBubble.Anchor(VerticalAnchor.BOTTOM, 16f);
            }
            else
            {
                // Action prompts show the star counter with the current action-point balance.
                topbarStar.Visible = true;
                topbarStar.SetAmount(Root.GetGlobalComponent<Economy>().GetBalance(CurrencyType.ActionPoint), false);

                var tutorial = Root.Instance.TutorialManager.CurrentTutorial;
                // The close button is allowed unless the current tutorial turns it off; with no
                // tutorial it is allowed.
                var narrativeCloseEnabled = tutorial?.NarrativeCloseEnabled ?? true;

                // After 300 ms, if a bubble still exists, the close button is shown, scales up
                // from 0.1 with an elastic ease and is subscribed.
                Tween.DelayedCall(300, delegate
                {
                    if (speechBubble != null)
                    {
                        btnClose.Visible = narrativeCloseEnabled;
                        if (narrativeCloseEnabled)
                        {
                            Tween.From(btnClose, 500, new TweenProperties(new { scaleX = 0.1f, scaleY = 0.1f }, 0, Easing.Elastic.EaseOut));
                            btnClose.TouchTap += BtnClose_TouchTap;
                        }
                    }
                });

                // The button label key is the bubble text key with "_Button" appended; the price
                // is the step's ActionPointCost in action points.
                var localizedButtonLabel = Root.Instance.Localization.FormatString($"{totemIslandNarrativePrefix}.{narrativeStep.Id}_Button");
                var btnChoose = new NarrativeButton(localizedButtonLabel, new Price(CurrencyType.ActionPoint, narrativeStep.ActionPointCost));

                speechBubble = new NarrativeBubble(bubbleArrowPosition,
                    $"{nameof(Game.Characters)}.{narrativeStep.Speaker}",
                    $"{totemIslandNarrativePrefix}.{narrativeStep.Id}",
                    btnChoose);
                speechBubble.ForceHideTailAndTag();
                // With the close button allowed, the bubble is raised to 58 plus the close
                // button's height so that it clears the button; otherwise it sits 16 units above
                // the bottom.
                speechBubble.Anchor(VerticalAnchor.BOTTOM, narrativeCloseEnabled ? 58 + btnClose.Height : 16);

                var economy = Root.GetGlobalComponent<Economy>();
                var missingActionPointsAmount = economy.GetMissingAmount(CurrencyType.ActionPoint, narrativeStep.ActionPointCost);
                // Choose advances only when no action points are missing or the tutorial fakes the
                // cost; otherwise it opens the out-of-points screen.
                if (missingActionPointsAmount == 0 || (tutorial?.FakeNarrativeCost ?? false))
                {
                    speechBubble.btnChoose.TouchTap += NarrativeTap;
                    speechBubble.btnChoose.TouchEndAudio = "sfx_ui_confirm";
                }
                else
                {
                    speechBubble.btnChoose.TouchTap += TapDisabledButton;
                }
            }

            speechBubble.Name = "speechBubble";

            // A fresh cover goes in with each bubble, and the bubble is added above it.
            AddCover();
            base.AddChild(speechBubble);

            // Start X for the slide-in, which tweens from this value to the bubble's current X.
            // Left: 540 minus the viewport width, so -540 for a 1080-wide viewport. Right: 540
            // plus the width, so 1620. TLE narratives and the none position stay at 0 and show no
            // character.
            float bubbleOffsetX = 0f;
            if (!narrativeMode.IsNarrativeTLE(narrativeId))
            {
                switch (bubbleArrowPosition)
                {
                    case BubbleArrowPosition.left:
                    case BubbleArrowPosition.left_think:
                        speechBubble.ShowCharacter(NarrativeBubble.Side.Left, narrativeStep.Speaker, narrativeStep.CharacterPose);
                        bubbleOffsetX = 540 - Root.Instance.LocalViewport.Width;
                        break;
                    case BubbleArrowPosition.right:
                    case BubbleArrowPosition.right_think:
                        speechBubble.ShowCharacter(NarrativeBubble.Side.Right, narrativeStep.Speaker, narrativeStep.CharacterPose);
                        bubbleOffsetX = 540 + Root.Instance.LocalViewport.Width;
                        break;
                }
            }

            // During the 300 ms slide, NarrativeTap is unsubscribed and UI input is off, so a tap
            // cannot advance mid-animation. On completion the tap handler is re-added only when
            // Choose is hidden, because action prompts advance through the button. The -= before
            // += avoids a double subscription. Input comes back on even if the bubble has been
            // removed in the meantime.
            if (shouldAnimateBubble)
            {
                shouldAnimateBubble = false;
                TouchTap -= NarrativeTap;

                FlashTools.DisableUiInput(true);
                Tween.From(speechBubble, 300,
                    new TweenProperties(new { x = bubbleOffsetX }, 0, Easing.Cubic.EaseOut)
                    {
                        OnComplete = _ =>
                        {
                            if (speechBubble != null)
                            {
                                Root.GetGlobalComponent<EventManager>().OnShowNarrativeSpeechBubble?.Invoke();
                                if (!speechBubble.btnChoose.Visible)
                                {
                                    TouchTap -= NarrativeTap;
                                    TouchTap += NarrativeTap;
                                }
                            }
                            FlashTools.DisableUiInput(false);
                        }
                    });
            }
            else
            {
                // Without the slide, the event fires at once and the subscription made above stays
                // in place.
                Root.GetGlobalComponent<EventManager>().OnShowNarrativeSpeechBubble?.Invoke();
            }
        }

        /// <summary>
        /// Undoes everything ShowSpeechBubble adds: cover, bubble (disposed), star counter and
        /// close-button handler. It runs before every advance.
        /// </summary>
        private void HideSpeechBubble()
        {
            RemoveCover();
            base.RemoveChild(speechBubble);
            speechBubble?.Dispose();
            speechBubble = null;
            topbarStar.Visible = false;
            btnClose.Visible = false;
            btnClose.TouchTap -= BtnClose_TouchTap;
        }

        public void ShowContinueIcon()
        {
            SetContinueIconVisible(true);
        }

        public void HideContinueIcon()
        {
            SetContinueIconVisible(false);
        }

        public void SetContinueIconVisible(bool visible)
        {
            // Does nothing when there is no bubble or the bubble has no continue icon.
            if (speechBubble == null) return;
            if (speechBubble.iconContinue == null) return;
            speechBubble.iconContinue.Visible = visible;
        }

        /// <summary>
        /// Clears any stale temp photo, renders the narrative camera at the frame HUD's on-screen
        /// size scaled by Stage.Scale, saves the render to the temp path and disposes the render
        /// target. The confirmation popup is then pushed and awaited, and input is re-enabled after
        /// the shutter tap disabled it. The temp file is what the popup previews.
        /// </summary>
        private async void TakePhotoAndShowPopup(NarrativeCamera narrativeCamera, NarrativePhotoFrame photoFrame)
        {
            string photoPath = NarrativePhotoData.GetPhotoPathForNarrativeId(narrativeMode.NarrativeId);
            string tempPhotoPath = NarrativePhotoData.GetTempPhotoPathForNarrativeId(narrativeMode.NarrativeId);
            if (File.Exists(tempPhotoPath))
            {
                File.Delete(tempPhotoPath);
            }

            Rectangle photoBounds = photoFrame.hud.AbsoluteBounds;

            RenderTarget photoRT = narrativeCamera.TakePhoto(photoBounds.Width, photoBounds.Height, Stage.Scale);
            photoRT.SaveToFile(tempPhotoPath);
            photoRT.Dispose();

            PhotoConfirmation photoPopup = new PhotoConfirmation(false, narrativeMode.InPhotoRetakeMode);
            photoPopup.SetNarrative(narrativeMode.NarrativeId);
            await FlashTools.PushScreenWithBlurAsync(photoPopup);
            FlashTools.DisableUiInput(false);

            {
                photoPopup.SetPhoto(tempPhotoPath);
                photoPopup.Flash();
                // The POI, location animation time and cinematic time are read once here and
                // captured by both popup handlers.
                Poi narrativePoi = map.FindPoiByNarrative(narrativeMode.NarrativeId);
                float locationAnimationTime = map.CurrentLocation.GetAnimationTimeMs();
                float cinematicTime = narrativePoi.GetCinematicTime();

                // Keep new photo: sets up the POI for TLE narratives, finishes the story and
                // passes the milestone result to Completed, and stores the photo data. It then
                // replaces the saved photo file with the temp file, saves everything and opens the
                // photo wall with the photo revealed, giving rewards only outside retake mode.
                photoPopup.OnKeepPhoto += delegate
                {
                    NarrativeMode narrativeMode = Root.GetGlobalComponent<NarrativeMode>();
                    if (narrativeMode.IsNarrativeTLE(narrativeMode.NarrativeId)) Root.GetGlobalComponent<SideProgressNarrative>().SetupPOI();

                    bool finishedMilestones = narrativeMode.FinishStory();
                    NarrativePhotoData photoData = new NarrativePhotoData(narrativeMode, map, narrativeCamera, photoBounds, Stage.Scale, locationAnimationTime, cinematicTime);
                    narrativeMode.AddNarrativePhotoData(photoData);
                    narrativeMode.Completed(finishedMilestones);
                    narrativeMode.LeavePhotoMode();

                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    if (File.Exists(photoPath))
                    {
                        File.Delete(photoPath);
                    }
                    FileMover.Move(tempPhotoPath, photoPath);
                    Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();

                    var p = new PhotoWall.Parameters()
                    {
                        NarrativeId = photoData.NarrativeId,
                        RevealPhoto = true,
                        GivePhotoRewards = !narrativeMode.InPhotoRetakeMode
                    };

                    Redirect(new PhotoWall.PhotoWallRedirection(p));
                };

                // Keep old photo: photo data from the current camera is still stored, but only
                // OnNarrativeCompleted is raised (FinishStory and Completed are not called). The
                // temp file is deleted, the saved photo file is left as it is, and the photo wall
                // opens without revealing the photo or giving rewards.
                photoPopup.OnKeepOld += delegate
                {
                    NarrativeMode narrativeMode = Root.GetGlobalComponent<NarrativeMode>();
                    if (narrativeMode.IsNarrativeTLE(narrativeMode.NarrativeId)) Root.GetGlobalComponent<SideProgressNarrative>().SetupPOI();

                    NarrativePhotoData photoData = new NarrativePhotoData(narrativeMode, map, narrativeCamera, photoBounds, Stage.Scale, locationAnimationTime, cinematicTime);
                    narrativeMode.AddNarrativePhotoData(photoData);
                    Root.GetGlobalComponent<EventManager>().OnNarrativeCompleted?.Invoke(narrativeMode.NarrativeId);

                    narrativeMode.LeavePhotoMode();
                    File.Delete(tempPhotoPath);
                    
                    var p = new PhotoWall.Parameters()
                    {
                        NarrativeId = photoData.NarrativeId
                    };

                    Redirect(new PhotoWall.PhotoWallRedirection(p));
                };
            }
        }

        /// <summary>
        /// Builds the same photo-wall redirection as the keep-new path, with rewards off by
        /// default.
        /// </summary>
        private void RedirectToPhotoWall(string narrativeId, bool givePhotoRewards = false)
        {
            var p = new PhotoWall.Parameters()
            {
                NarrativeId = narrativeId,
                RevealPhoto = true,
                GivePhotoRewards = givePhotoRewards
            };

            Redirect(new PhotoWall.PhotoWallRedirection(p));
        }

        /// <summary>
        /// The close button ignores input while the transition runs, and the base camera is cleared
        /// first. The first callback stores the POI and applies the current step; the second turns
        /// the close button back on.
        /// </summary>
        private void HandleCinematicTransition()
        {
            btnClose.MouseEnabled = false;
            cameraBrain.SetBaseCamera(null);
            cinematicNarrative.HandleCinematicTransition((Poi poi) =>
                                                         {
                                                             this.poi = poi;
                                                             ApplyCurrentStep();
                                                         },
                                                         () => btnClose.MouseEnabled = true);
        }

        private void ShowUnlockMode()
        {
            // When no region is tied to the narrative directly, the tutorial manager's
            // narrative-to-POI mapping is used to find it through its POI.
            Region reg = map.FindRegionByNarrative(narrativeMode.NarrativeId);
            if (reg == null)
            {
                var poiId = Root.Instance.TutorialManager.NarrativeToPoi(narrativeMode.NarrativeId);
                reg = map.FindRegionByPOI(poiId);
            }

            map.UnlockRegion(reg);

            // After unlocking, the step behaves like an animation step.
            ShowAnimationMode();
        }

        /// <summary>
        /// A tap advances early; otherwise the step advances after 1500 ms. Either way
        /// ToNextNarrativeStep kills the timer, so the step advances only once. The flag makes the
        /// next bubble slide in.
        /// </summary>
        private void ShowAnimationMode()
        {
            AddCover();
            TouchTap += NarrativeTap;

            autoStepTween = Tween.DelayedCall(1500, delegate
            {
                TouchTap -= NarrativeTap;
                ToNextNarrativeStep();
            });
            shouldAnimateBubble = true;
        }

        public void ShowPhotoMode()
        {
            // Screen taps stop advancing; from here the photo frame's buttons drive the flow.
            TouchTap -= NarrativeTap;
            // Runs once NarrativeMode has reached photo mode: it removes the cinematic object,
            // hides the map characters, re-enables the POI mesh and builds the frame together with
            // the photo camera. The shutter disables input before capturing; the slider drives the
            // camera dolly.
            narrativeMode.TransitionToPhotoMode((() =>
                                                 {
                                                     cinematicNarrative.DisposeOfCinematicGameobject();

                                                     map.ToggleAllCharactersOnMap(false);
                                                     MouseEnabled = false;
                                                     if (poi != null)
                                                     {
                                                         poi.CurrentPoiMeshObject.Enabled = true;
                                                     }

                                                     NarrativePhotoFrame photoFrame = new NarrativePhotoFrame();

                                                     // Set up photo camera
                                                     NarrativeCamera narrativeCamera = narrativeMode.ActivateNarrativePhotoCamera();

                                                     photoFrame.btnPhoto.TouchTap += delegate
                                                     {
                                                         FlashTools.DisableUiInput(true);
                                                         TakePhotoAndShowPopup(narrativeCamera, photoFrame);
                                                     };
                                                     photoFrame.dragSlider.OnSliderPercentageChanged += narrativeCamera.UpdateDolly;

                                                     FlashTools.DisableUiInput(false);

                                                     AddChild(photoFrame);
                                                 }));

        }

        /// <summary>
        /// After the DLC check, a step with no cost, or one under a tutorial that fakes the cost,
        /// advances at once. Any other step plays the star-spending animation, which advances when
        /// it ends.
        /// </summary>
        private void NarrativeTap(object sender, TouchEventArgs touchEvent)
        {
            NarrativeTapBefore();
            if (!DlcManager.Instance.IsTemplateInstalled(narrativeMode.GetNextStepMesh(), out _))
            {
                return;
            }
            int actionPointCost = narrativeMode.CurrentStep.ActionPointCost;
            var tutorial = Root.Instance.TutorialManager.CurrentTutorial;
            if (actionPointCost <= 0 || (tutorial?.FakeNarrativeCost ?? false))
            {
                ToNextNarrativeStep();
            }
            else
            {
                MoreAsync.FireAndForgetTask(SpendAnimationStart(actionPointCost));
            }
        }

        /// <summary>
        /// When the next step's mesh template is missing, the DLC popup is shown and the tap
        /// handler and input are left as they were, so a later tap can try again. Otherwise both
        /// are switched off until ToNextNarrativeStep turns input back on.
        /// </summary>
        private void NarrativeTapBefore()
        {
            if (!DlcManager.Instance.IsTemplateInstalled(narrativeMode.GetNextStepMesh(), out string dlcID))
            {
                DlcManager.Instance.ShowDLCPopup(new[] { dlcID });
                return;
            }

            TouchTap -= NarrativeTap;

            MouseEnabled = MouseChildren = false;
        }

        /// <summary>
        /// Both points are converted into TopLayer space. Counter updates are paused while the
        /// stars fly. FloorInt(350.0f) gives a 350 ms wait.
        /// </summary>
        private async Task SpendAnimationStart(int cost)
        {
            Vector2 startPos = FlashTools.LocalToOtherLocal(topbarStar, Layers.TopLayer, new Vector2(topbarStar.icon.X, topbarStar.icon.Y));
            var endStar = speechBubble.btnChoose.content.GetChildByName("icon") as DisplayObjectContainer; ;
            Vector2 endPos = FlashTools.LocalToOtherLocal(endStar.Parent, Layers.TopLayer, new Vector2(endStar.X, endStar.Y));

            topbarStar.DisableUpdating = true;

            FlashTools.AnimateBounce(topbarStar.icon, 500, topbarStar.icon.ScaleX, 1.4f * topbarStar.icon.ScaleX);

            await Task.Delay(GameMath.FloorInt(350.0f));

            TweenSequence tweens = new TweenSequence();
            // For cost 3, stars start at 0, 350 and 700 ms and each flies for 500 ms; Y eases out
            // while X eases in, which curves the path. Each star lowers the displayed count by one
            // when it starts, then removes itself, spawns an impact effect and bounces the button
            // icon when it lands.
            for (int i = 0; i < cost; i++)
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_collect_star");
                IconStar star = new IconStar();
                star.X = startPos.X;
                star.Y = startPos.Y;
                Layers.TopLayer.AddChild(star);
                GameObject trail = FlashTools.LoadTemplate(star, "Templates/UIParticles/ItemTrail.tx",
                                                           null, false, 150f, 0f, FlashTools.DisplayAlign.FIT, false, false, true);

                TweenProperties tp = new TweenProperties(new { y = endPos.Y }, i * 350, Easing.Cubic.EaseOut);
                tp.OnComplete = (_) =>
                                {
                                    Layers.TopLayer.RemoveChild(star);
                                    GameObject impactTrailTemplate = FlashTools.LoadTemplate(endStar,
                                                                                             "Templates/UIParticles/ItemImpact.tx",
                                                                                             null, false, 150f, 0f, FlashTools.DisplayAlign.FIT, false, false, false);

                                    FlashTools.AnimateBounce(endStar, 350, 1f, 1.4f);
                                };
                tp.OnStart = _ => topbarStar.SetAmount(topbarStar.GetDisplayedAmount() - 1, true);

                TweenProperties tpX = new TweenProperties(new { x = endPos.X }, i * 350, Easing.Cubic.EaseIn);

                tweens.Add(new Tween(star, 500, tpX));
                tweens.Add(new Tween(star, 500, tp));
            }

            // When every star tween has finished, the Choose button shrinks away.
            tweens.OnComplete = StarAnimationOver;
            tweens.Play();
        }

        private void StarAnimationOver(object s = null)
        {
            // Choose shrinks to 0.25 and fades out over 200 ms after a 150 ms delay, then
            // SpendAnimationOver runs.
            TweenProperties btnCloseTweenProps = new TweenProperties(new { scaleX = 0.25f, scaleY = 0.25f, alpha = 0f }, 150, Easing.Quadratic.EaseIn);
            btnCloseTweenProps.OnComplete = SpendAnimationOver;

            Tween.To(speechBubble.btnChoose, 200, btnCloseTweenProps);
        }

        /// <summary>
        /// Turns counter updates back on, slides the bubble off to the left by one viewport width
        /// over 350 ms, then advances.
        /// </summary>
        private void SpendAnimationOver(object s = null)
        {
            topbarStar.DisableUpdating = false;

            TweenProperties speechBubbleTweenProps = new TweenProperties(new { x = -Root.Instance.LocalViewport.Width });
            speechBubbleTweenProps.OnComplete = _ =>
                                                {
                                                    ToNextNarrativeStep();
                                                };
            Tween.To(speechBubble, 350, speechBubbleTweenProps);
        }

        /// <summary>
        /// Re-enables input, stops any auto-advance and removes the current bubble before moving
        /// on. Under a tutorial that fakes the cost, goToNext is false when passed to ToNextStep.
        /// The skip sound plays only when ToNextStep returns true. Progress is saved after every
        /// step, then the new step is applied.
        /// </summary>
        private void ToNextNarrativeStep(bool skipToActionPrompt = false)
        {
            MouseEnabled = MouseChildren = true;

            if (autoStepTween != null)
            {
                autoStepTween.Kill(false);
                autoStepTween = null;
            }

            HideSpeechBubble();

            bool goToNext = true;
            var tutorial = Root.Instance.TutorialManager.CurrentTutorial;
            if (tutorial != null)
            {
                if (tutorial.FakeNarrativeCost)
                {
                    goToNext = false;
                }
            }
            if (narrativeMode.ToNextStep(goToNext, skipToActionPrompt))
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_skip_dialog");
            }
            Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            ApplyCurrentStep();
        }

        /// <summary>
        /// Input is switched off and the close handler removed so that the close cannot run twice.
        /// </summary>
        private void Close()
        {
            MouseEnabled = MouseChildren = false;

            btnClose.TouchTap -= BtnClose_TouchTap;

            HandleClose();
        }

        /// <summary>
        /// onEnd re-enables the POI mesh and pops this menu. The camera returns to auto control
        /// unless a cinematic controls it. Without a bubble the cinematic ends at once. With one,
        /// the bubble drops by one viewport height and fades over 400 ms, then the cinematic ends
        /// and the bubble, passed as OnCompleteParam, is removed and disposed.
        /// </summary>
        private void HandleClose()
        {
            Action onEnd = () =>
                           {
                               if (poi != null)
                               {
                                  poi.CurrentPoiMeshObject.Enabled = true;
                               }
                               Root.Instance.MenuStack.Pop();
                            };

            if (cameraBrain.Controller != CameraBrain.ControlType.CINEMATIC)
            {
                cameraBrain.FreezeCamera(false, CameraBrain.ControlType.AUTO_CONTROL);
            }

            if (speechBubble == null)
            {
                cinematicNarrative.CinematicEnd(onEnd);
            }
            else
            {
                TweenProperties speechBubbleTweenProps = new TweenProperties(new
                                                                             {
                                                                                 y = speechBubble.Y +
                                                                                     Root.Instance.LocalViewport.Height,
                                                                                 alpha = 0f
                                                                             }, 0, Easing.Cubic.EaseIn)
                {
                    OnComplete = param =>
                                 {
                                     cinematicNarrative.CinematicEnd(onEnd);
                                     var displayObject = param as DisplayObject;
                                     displayObject.Parent.RemoveChild(displayObject);
                                     displayObject.Dispose();
                                 },
                    OnCompleteParam = speechBubble
                };
                Tween.To(speechBubble, 400, speechBubbleTweenProps);

                // The same properties object is reused for the close button, with a 50 ms delay, a
                // shrink to 0.4, a fade over 150 ms and no completion callback.
                speechBubbleTweenProps.Delay = 50;
                speechBubbleTweenProps.ToValues = new { scaleX = 0.4f, scaleY = 0.4f, alpha = 0f };
                speechBubbleTweenProps.OnCompleteParam = null;
                speechBubbleTweenProps.OnComplete = null;
                Tween.To(btnClose, 150, speechBubbleTweenProps);
            }
        }

        /// <summary>
        /// The back key acts on the close button.
        /// </summary>
        public override InteractiveObject BackKeyHandler { get => btnClose; }
    }
}
