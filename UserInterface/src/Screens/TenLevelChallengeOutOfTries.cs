/*
 * Shows a full-screen notice when the player has run out of tries in the ten-level challenge
 * event, with a character in a sad pose and a countdown to the next life. When added to the stage
 * it sets the background, layout and localized text, then subscribes to the global ticker so each
 * tick refreshes the countdown. The screen removes itself from the menu stack when the close
 * button is tapped, or when the event's scoring has no life cooldown any more. Both subscriptions
 * are disposed when it leaves the stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Characters.Animators;
using Game.DataTables;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.Scoring;
using Ixtarex.Aspects;
using JetBrains.Annotations;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Newtonsoft.Json;
using Ixtarex.Util;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Utils;
using Game.SocialEvents;
using UserInterface.Screens;
using Game.Components;

namespace UserInterface.Screens
{
    [PublicAPI]
    public class TenLevelChallengeOutOfTries : UIMenu
    {
        public TemplateBg bg;
        public Textfield textOutOfTries;
        public Textfield textNextLife;
        public Textfield textNextLifeTime;
        public MovieClip iconLevelChallengeLife;
        public MovieClip bubble;
        public MovieClip render;
        public UIButton btnClose;

        /// <summary>
        /// Evaluated on every access rather than cached: the first TenLevelChallengeEvent among the
        /// valid events, or null when none is running.
        /// </summary>
        private TenLevelChallengeEvent TenLevelChallengeEvent => Root.GetGlobalComponent<SEMComponent>().ValidEvents.OfType<TenLevelChallengeEvent>().FirstOrDefault();

        /// <summary>
        /// Subscription handles that must be disposed on removal, or the ticker would keep calling
        /// UpdateRemainingTime on a screen that is off the stage.
        /// </summary>
        private IDisposable ticker;
        private IDisposable btnCloseTouchTap;

        protected override void OnAddedToStage (object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            Topbar.Instance.Hide(true);
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.MIDDLE, 0);

            // Looks up character data by a fixed id, loads it into the render clip and forces the
            // sad animation on its controller.
            Root.GetGlobalComponent<CharacterDataTable>().Characters.TryGetValue("C_Mickey", out CharacterData mickeyCharacterData);
            GameObject mickeyRenderObject = FlashTools.LoadCharacter(render, mickeyCharacterData);
            CharacterAnimationController controller = mickeyRenderObject.GetComponent<CharacterAnimationController>();
            controller.ForceAnimation("sad");

            textOutOfTries.AntiSpillType            = textNextLife.AntiSpillType            = AntiSpillType.BALANCED;
            textOutOfTries.HtmlText                 = Root.Instance.Localization.FormatString((LocId)"UI.TenLevelChallengeOutOfTriesTitle");
            textNextLife.HtmlText                   = Root.Instance.Localization.FormatString((LocId)"UI.TenLevelChallengeOutOfTriesRefill");

            // Fires on every engine tick, so the countdown text is rebuilt continuously while the
            // screen is on the stage.
            ticker = Ticker.Instance.WhenTick().Subscribe(_ => UpdateRemainingTime());
            btnCloseTouchTap = btnClose.WhenTouchTap().Subscribe(_ => Close());
        }

        private void UpdateRemainingTime()
        {
            // With no running event or no scoring, the tick does nothing and the last shown time
            // stays on screen.
            var scoring = TenLevelChallengeEvent?.Scoring;
            if (scoring != null)
            {
                // A null cooldown means the wait for a life is over, so the screen closes itself
                // instead of showing a time.
                if (scoring.LifeCooldown != null)
                {
                    // Turns the cooldown's end time into time left relative to server time before
                    // formatting it.
                    TimeSpan addRemainingTime = Root.GetGlobalComponent<TimeManager>().GetRemainingServerTime(scoring.LifeCooldown.EndTime);
                    textNextLifeTime.HtmlText = Root.Instance.Localization.FormatDuration(addRemainingTime, 2);
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Reached from the close button tap and from the end of the cooldown; BackKeyHandler
        /// points at the same button.
        /// </summary>
        private void Close()
        {
            btnCloseTouchTap.Dispose();
            Root.Instance.MenuStack.Remove(this);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs args)
        {
            ticker.Dispose();
            btnCloseTouchTap.Dispose();

            base.OnRemovedFromStage(sender, args);
        }

        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
