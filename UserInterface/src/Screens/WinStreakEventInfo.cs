/*
 * Full-screen info menu for a win-streak event. When added to the stage, it fills in the texts and
 * shows up to three reward icons from the last milestone, with ticks for reached progress. It then
 * loads the Merlin character and subscribes a per-frame timer update. The show animation fades
 * elements in one after another with input disabled, and wires the play and close taps only when
 * it completes. Closing runs a mirrored fade-out and pops the menu; the timer also pops it once
 * the event has ended.
 */
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Localization;
using Game.Rewards;
using Game.SocialEvents.ConcreteEvents;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class WinStreakEventInfo : UserInterface.Components.UIMenu
    {
        public UserInterface.Components.TemplateBg bg;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textName;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textFlavor;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textDesc;
        public UserInterface.Components.UIProgressBar progressBar;
        public UserInterface.Components.UIButton btnPlay;
        public UserInterface.Components.UIButton btnClose;
        public UserInterface.MovieClips.UITimer timer;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip render;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip effect;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip effectMask;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconReward_0;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconReward_1;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconReward_2;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconTick_0;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconTick_1;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconTick_2;

        /// <summary>
        /// Set in OnAddedToStage; the hide animation reads its MaterialFade, so closing depends on
        /// that setup having run.
        /// </summary>
        private Ixtarex.Engine.GameObject merlinObject = null;
        private CharacterAnimationController merlinAnimationController = null;

        /// <summary>
        /// Source of titles, rewards, progress and end time for the whole menu.
        /// </summary>
        private readonly WinStreakEvent winStreakEvent = null;

        public WinStreakEventInfo(WinStreakEvent winStreakEvent, bool showPlayButton = true)
        {
            this.winStreakEvent = winStreakEvent;

            // Play shows only when requested and when a LevelManager exists and reports a playable
            // level; a missing LevelManager counts as no playable level.
            btnPlay.Visible = showPlayButton
                && (Root.GetGlobalComponent<LevelManager>()?.HasPlayableLevel() ?? false);
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            Anchor(HorizontalAnchor.CENTER, 0);
            Topbar.Instance.Hide(true);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            btnPlay.LabelID = "UI.Play";
            btnPlay.Anchor(VerticalAnchor.BOTTOM, 228);

            // The chained assignment sets both the name and flavor fields to trailing anti-spill;
            // textDesc keeps its own setting.
            textName.AntiSpillType = textFlavor.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.TRAILING;
            textName.HtmlText = Root.Instance.Localization.FormatString(winStreakEvent.Title);
            textFlavor.HtmlText = Root.Instance.Localization.FormatString(winStreakEvent.FlavorText);
            textDesc.HtmlText = Root.Instance.Localization.FormatString(winStreakEvent.Description);
            // The label stays empty until the first EnterFrame writes the remaining time.
            timer.Label = string.Empty;

            List<Ixtarex.Engine.UI.Flash.Display.MovieClip> icons = new List<Ixtarex.Engine.UI.Flash.Display.MovieClip>() { iconReward_0, iconReward_1, iconReward_2 };
            List<Ixtarex.Engine.UI.Flash.Display.MovieClip> ticks = new List<Ixtarex.Engine.UI.Flash.Display.MovieClip>() { iconTick_0, iconTick_1, iconTick_2 };
            // Rewards come from the last milestone only; Linq's Last throws if there are no
            // milestones.
            List<QuantifiedReward> rewards = winStreakEvent.Rewarding.Milestone.Last().Reward;
            for (int i = 0; i < icons.Count; i++)
            {
                // ElementAtOrDefault gives null past the end, so with two rewards the third icon
                // and tick are hidden; rewards beyond three are never shown.
                QuantifiedReward reward = rewards.ElementAtOrDefault(i);
                Ixtarex.Engine.UI.Flash.Display.MovieClip icon = icons[i];
                Ixtarex.Engine.UI.Flash.Display.MovieClip tick = ticks[i];

                if (reward != null)
                {
                    icon.Visible = true;
                    // Each icon clip stops on the frame chosen by the reward's Id.
                    icon.GotoAndStop(reward.Reward.Id);
                    // Tick i shows when progress exceeds i, e.g. progress 2 ticks icons 0 and 1.
                    tick.Visible = winStreakEvent.Rewarding.Progress > i;
                }
                else
                {
                    icon.Visible = tick.Visible = false;
                }
            }

            // Merlin animation
            CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            CharacterData characterData = characterDataTable.Characters["C_Merlin"];
            merlinObject = FlashTools.LoadCharacter(render, characterData, false);
            // The hide animation fades Merlin through this MaterialFade, so it has to be present.
            merlinObject.GetOrAddComponent<Game.Components.MaterialFade>();
            merlinAnimationController = merlinObject.GetComponent<CharacterAnimationController>();

            // Removed again in OnRemovedFromStage.
            EnterFrame += WinStreakEventInfo_EnterFrame;

            StartShowAnimation();
        }

        private void StartShowAnimation()
        {
            // Input stays disabled until the sequence completes, and the buttons get handlers only
            // then.
            FlashTools.DisableUiInput(true);
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tle_event_showing_boosters");

            const float defaultAnimDuration = 150f;
            const float defaultAnimDelay = 50f;

            // These are left out of the alpha reset below: bg fades through its MaterialFade,
            // effectMask is revealed by its ScaleY tween, and render and effect stay as they are.
            Ixtarex.Engine.UI.Flash.Display.DisplayObject[] animatedChidren = new Ixtarex.Engine.UI.Flash.Display.DisplayObject[]
            {
                bg, render, effect, effectMask
            };

            Game.Components.MaterialFade bgFade = bg.gameObject.GetComponent<Game.Components.MaterialFade>();
            // bg must carry a MaterialFade; the first tween raises Fade from 0 to 1.
            bgFade.Fade = 0.0f;

            // Set effectMask height for the mask animation
            effectMask.Height = 0.1f;

            // We set all children to be transparent
            foreach (Ixtarex.Engine.UI.Flash.Display.DisplayObject child in Children)
            {
                // Every other child starts fully transparent so the tweens below can fade it in.
                if (!animatedChidren.Contains(child))
                    child.Alpha = 0.0f;
            }

            // Merlin: Set initial animation
            merlinAnimationController.ForceAnimationSequence("do_magic_start", "do_magic_idle", "do_magic_pose");

            // Set initial animation properties
            Ixtarex.Engine.UI.Animation.TweenProperties animationProperties = new Ixtarex.Engine.UI.Animation.TweenProperties(new { Alpha = 1.0f }, 0, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut);
            // Create animation sequence
            Ixtarex.Engine.UI.Animation.TweenSequence animation = new Ixtarex.Engine.UI.Animation.TweenSequence();

            // animationProperties.Delay is 0 when the bg tween is added, then steps by 50 between
            // adds: 50 for textName, 100 for timer, and so on up to 300 for btnClose.
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(bgFade, defaultAnimDuration, new Ixtarex.Engine.UI.Animation.TweenProperties(new { Fade = 1.0f }, 0, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)));
            animationProperties.Delay += defaultAnimDelay;

            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(textName, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;

            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(timer, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;

            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(textFlavor, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;

            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(textDesc, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;

            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(btnPlay, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;

            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(btnClose, defaultAnimDuration, animationProperties));

            // This delay is to wait for merlin's idle animation
            animationProperties.Delay += 350;

            // This tween has its own properties with the current delay, 300 plus 350 = 650, and
            // runs 150 to bring ScaleY to 1.
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(effectMask, defaultAnimDelay * 3, new Ixtarex.Engine.UI.Animation.TweenProperties(new { ScaleY = 1.0f }, animationProperties.Delay)));
            animationProperties.Delay += defaultAnimDelay;

            // OnStart loads an impact particle template into the icon being tweened; each icon is
            // handed over through OnStartParam, set in the loop below.
            animationProperties.OnStart = (icon) =>
            {
                FlashTools.LoadTemplate(icon as Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer, "Templates/UIParticles/ItemImpact.tx");
            };

            List<Ixtarex.Engine.UI.Flash.Display.MovieClip> icons = new List<Ixtarex.Engine.UI.Flash.Display.MovieClip>() { iconReward_0, iconReward_1, iconReward_2 };
            List<Ixtarex.Engine.UI.Flash.Display.MovieClip> ticks = new List<Ixtarex.Engine.UI.Flash.Display.MovieClip>() { iconTick_0, iconTick_1, iconTick_2 };

            // Icons are added at delays 700, 750 and 800, which leaves Delay at 850.
            foreach (Ixtarex.Engine.UI.Flash.Display.MovieClip icon in icons)
            {
                animationProperties.OnStartParam = icon;
                animation.Add(new Ixtarex.Engine.UI.Animation.Tween(icon, defaultAnimDuration, animationProperties));
                animationProperties.Delay += defaultAnimDelay;
            }

            // Fresh properties for the ticks scale and fade them in from the 850 delay; the
            // particle OnStart is not set on this object.
            animationProperties = new Ixtarex.Engine.UI.Animation.TweenProperties(
                new { ScaleX = 1.0f, ScaleY = 1.0f, Alpha = 1.0f },
                animationProperties.Delay,
                Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut);

            foreach (Ixtarex.Engine.UI.Flash.Display.MovieClip tick in ticks)
            {
                // Hidden ticks are skipped so they take no slot in the stagger; with progress 1,
                // only tick 0 animates, at 850.
                if (!tick.Visible)
                    continue;

                // Starts at half size so the tween grows it to full size.
                tick.ScaleX = tick.ScaleY = 0.5f;
                animation.Add(new Ixtarex.Engine.UI.Animation.Tween(tick, defaultAnimDuration, animationProperties));
                animationProperties.Delay += defaultAnimDelay;
            }

            // Until this runs, taps on play or close do nothing.
            animation.OnComplete = _ =>
            {
                btnPlay.TouchTap += BtnPlay_TouchTap;
                btnClose.TouchTap += BtnClose_TouchTap;
                FlashTools.DisableUiInput(false);
            };

            animation.Play();
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // Stops polling the event end time once the menu is off stage.
            EnterFrame -= WinStreakEventInfo_EnterFrame;
        }

        private void WinStreakEventInfo_EnterFrame(object sender, EventArgs e)
        {
            // When no time remains, the menu pops itself and skips the label update.
            if (!(Root.GetGlobalComponent<TimeManager>().GetRemainingTime(winStreakEvent.EndTime).TotalSeconds > 0))
            {
                Root.Instance.MenuStack.Pop();
                return;
            }

            timer.Label = Root.Instance.Localization.FormatDuration(Root.GetGlobalComponent<TimeManager>().GetRemainingTime(winStreakEvent.EndTime), 2);
        }

        private void BtnPlay_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            Redirect(new LevelIntro.Redirection());
        }

        private void BtnClose_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // Input is disabled here and again in StartHideAnimation; the hide sequence enables it
            // when it completes.
            FlashTools.DisableUiInput(true);
            StartHideAnimation();
        }

        private void StartHideAnimation()
        {
            FlashTools.DisableUiInput(true);

            const float defaultAnimDuration = 150f;
            const float defaultAnimDelay = 50f;

            Game.Components.MaterialFade bgFade = bg.gameObject.GetComponent<Game.Components.MaterialFade>();
            // Relies on the MaterialFade added in OnAddedToStage.
            Game.Components.MaterialFade merlinFade = merlinObject.GetComponent<Game.Components.MaterialFade>();

            // Mirrors the show order with Alpha 0: textName at 50, timer 100, textFlavor 150,
            // textDesc 200, then each icon with its tick at 250, 300 and 350, and effect and
            // Merlin also at 350. btnPlay follows at 400, and btnClose with the bg fade at 450.
            Ixtarex.Engine.UI.Animation.TweenProperties animationProperties = new Ixtarex.Engine.UI.Animation.TweenProperties(new { Alpha = 0.0f }, 0, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut);
            Ixtarex.Engine.UI.Animation.TweenSequence animation = new Ixtarex.Engine.UI.Animation.TweenSequence();
            
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(textName, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(timer, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(textFlavor, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(textDesc, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(iconReward_0, defaultAnimDuration, animationProperties));
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(iconTick_0, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(iconReward_1, defaultAnimDuration, animationProperties));
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(iconTick_1, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(iconReward_2, defaultAnimDuration, animationProperties));
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(iconTick_2, defaultAnimDuration, animationProperties));
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(effect, defaultAnimDuration, animationProperties));
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(merlinFade, defaultAnimDuration, new Ixtarex.Engine.UI.Animation.TweenProperties(new { Fade = 0.0f }, animationProperties.Delay, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)));
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(btnPlay, defaultAnimDuration, animationProperties));
            animationProperties.Delay += defaultAnimDelay;
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(btnClose, defaultAnimDuration, animationProperties));
            animation.Add(new Ixtarex.Engine.UI.Animation.Tween(bgFade, defaultAnimDuration, new Ixtarex.Engine.UI.Animation.TweenProperties(new { Fade = 0.0f }, animationProperties.Delay, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)));

            // The menu is popped only after everything has faded, and input returns after the pop.
            animation.OnComplete = _ =>
            {
                Root.Instance.MenuStack.Pop();
                FlashTools.DisableUiInput(false);
            };
            animation.Play();
        }

        /// <summary>
        /// Back key handling goes to btnClose, whose tap handler exists only after the show
        /// animation has completed.
        /// </summary>
        public override Ixtarex.Engine.UI.Flash.Display.InteractiveObject BackKeyHandler => btnClose;
    }
}
