/*
 * A full-screen daily login reward screen. When added to the stage it fills seven day clips from
 * the reward list and parks the luggage panel one viewport width to the left, with the title and
 * close button hidden. The reveal starts only when the screen regains focus after first losing it.
 * It slides the panel in and plays the current day's clip, and if that clip is a DailyLoginEnd,
 * the panel slides out and back in filled with next week's rewards. Closing fades the screen out,
 * cancels pending tweens, and pops the menu either at once or on the next focus-in.
 */
using System;
using System.Collections.Generic;
using Game.DailyLogin;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class DailyLogin : UIMenu, IFastAccess
    {
        [Embed]
        public TemplateBg            bg;
        [Embed]
        public DailyLoginLuggage     luggage;
        [Embed]
        public ButtonCloseScreen     btnClose;
        [Embed]
        public Textfield             textTitle;
        
        private List<RewardImageData> dailyRewards;
        private List<RewardImageData> nextWeekRewards;
        private int                   day;
        private int                   weekType;
        
        public DailyLoginDayBase CurrentDayMc { get; private set; }

        private TweenCancellationToken cancellationToken;

        /// <summary>
        /// nextWeekRewards may be null here. It is read only in ShowNextWeek, which runs only when
        /// the current day clip is a DailyLoginEnd, and then it needs at least seven entries.
        /// </summary>
        public DailyLogin(List<RewardImageData> dailyRewards, int weekType, int day, List<RewardImageData> nextWeekRewards = null)
        {
            this.dailyRewards = dailyRewards;
            this.weekType = weekType;
            this.day = day;
            this.nextWeekRewards = nextWeekRewards;
            
            // Only the first FocusOut arms the FocusIn handler, so the show animation waits for
            // focus to come back rather than running on the initial push.
            FocusOut += DailyLogin_FocusOut;
        }

        private void DailyLogin_FocusOut(object sender, EventArgs e)
        {
            // Unsubscribing keeps DailyLogin_FocusIn from being subscribed more than once.
            FocusOut -= DailyLogin_FocusOut;
            FocusIn  += DailyLogin_FocusIn;
        }

        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            FlashTools.DisableUiInput(false);
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName           = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Stretch);

            textTitle.AntiSpillType     = AntiSpillType.FitOnYCentered;

            // A weekType of 0 selects the continuous texts, and any other value selects the streak
            // texts.
            if (weekType == 0)
            {
                textTitle.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString("UI.DailyLoginTitleContinous"));
                luggage.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.DailyLoginDescContinous");
            }
            else
            {
                textTitle.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString("UI.DailyLoginTitleStreak"));
                luggage.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.DailyLoginDescStreak");
            }

            // dailyRewards must hold at least seven entries. With day = 3, days 1 and 2 get true
            // as the first Init argument, day 3 becomes CurrentDayMc, and days 4 to 7 get false.
            for (int i = 0; i < 7; ++i)
            {
                var dayMc = luggage.GetChildByName($"day_{i + 1}") as DailyLoginDayBase;
                dayMc.Init(i + 1 < day, i + 1, dailyRewards[i].ImageName, dailyRewards[i].Amount);

                if (i + 1 == day)
                {
                    CurrentDayMc = dayMc;
                }
            }
            
            // Moving the panel left by one viewport width puts it off-screen, and
            // StartShowAnimation tweens it back by the same width.
            luggage.X -= Root.Instance.LocalViewport.Width;
            luggage.Y  = Root.Instance.LocalViewport.Height / 2f;

            btnClose.Alpha = textTitle.Alpha = 0f;
            
            // Children stay non-interactive until the show sequence completes, so taps during the
            // intro are ignored.
            MouseChildren = false;
            btnClose.TouchTap += BtnClose_TouchTap;
            
            FlashTools.DisableUiInput(false);
            
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_daily_login_bonus");
        }

        private void DailyLogin_FocusIn(object sender, EventArgs e)
        {
            Topbar.Instance.Hide(true);
            
            FocusIn -= DailyLogin_FocusIn;

            StartShowAnimation();
        }

        private void StartShowAnimation()
        {
            var tweenSequence = new TweenSequence();

            tweenSequence.Add(new Tween(textTitle, 250, new TweenProperties(new { Alpha = 1f }, 0, Cubic.EaseOut)));
            // The target is the parked X plus one viewport width, which is the panel's position
            // before OnAddedToStage shifted it.
            tweenSequence.Add(new Tween(luggage, 250, new TweenProperties(new { X = luggage.X + Root.Instance.LocalViewport.Width }, 200, Cubic.EaseOut)));
            tweenSequence.Add(new Tween(btnClose, 250, new TweenProperties(new { Alpha = 1f }, 500, Cubic.EaseOut)));

            // The token is stored in a field so the close handler can cancel this sequence and the
            // delayed ShowNextWeek call.
            cancellationToken = new TweenCancellationToken();

            tweenSequence.CancellationToken = cancellationToken;

            tweenSequence.OnComplete = _ =>
            {
                CurrentDayMc.Play();

                if (CurrentDayMc is DailyLoginEnd)
                {
                    // ShowNextWeek is scheduled after 1500 ms on the same token, so closing first
                    // cancels it.
                    Tween.DelayedCall(1500, ShowNextWeek, cancellationToken: cancellationToken);
                }
                MouseChildren = true;
            };

            tweenSequence.Play();
        }

        private void ShowNextWeek(object param)
        {
            // Returns early if the screen has already been removed from its parent when the
            // delayed call fires.
            if (Parent == null) return;
            
            // Replacing the field means closing cancels these tweens instead of the finished
            // intro's.
            cancellationToken = new TweenCancellationToken();

            var tweenSequence = new TweenSequence { CancellationToken = cancellationToken };
            
            // Slides the panel one width to the right, off-screen. The second tween then brings it
            // in from one width left of its current X back to that X.
            tweenSequence.Add(new Tween(luggage, 500, new TweenProperties(new {  X = luggage.X + Root.Instance.LocalViewport.Width }, 0, Cubic.EaseIn)));
            tweenSequence.Add(new Tween(luggage, 500, new TweenProperties(null) {  FromValues = new {  X = luggage.X - Root.Instance.LocalViewport.Width},
                                                                                       ToValues   = new {  X = luggage.X},
                                                                                       Ease       = Cubic.EaseOut,
                                                                                       Delay      = 550f})); 
            
            // At 500 ms, while the panel is away, every day clip is re-initialised with next
            // week's rewards and false as its first argument.
            Tween.DelayedCall(500, (_) =>
            {
                for (int i = 0; i < 7; i++)
                {
                    var dayMc = luggage.GetChildByName($"day_{i + 1}") as DailyLoginDayBase;
                    dayMc.Init(false, i + 1, nextWeekRewards[i].ImageName, nextWeekRewards[i].Amount);
                }
            }, cancellationToken: cancellationToken);

            tweenSequence.Play();
        }

        private void BtnClose_TouchTap(object    sender,
                                       TouchEventArgs touchEvent)
        {
            // Taps are blocked during the fade so the close action cannot start twice.
            MouseChildren = false;
            Tween.To(this, 150, new TweenProperties(new { Alpha = 0f }) {
					  OnComplete = (_) =>
                        {
                            // The token is null if the show sequence never started, hence the
                            // null-conditional call.
                            cancellationToken?.Invoke();
                            
                            // A true result defers the pop until this screen next gains focus.
                            var endFinished = NotificationTrigger.TriggerDailyLogin();
                            if (endFinished)
                            {
                                FocusIn += OnMenuPop;
                            }
                            else
                            {
                                Root.Instance.MenuStack.Pop();
                            }
                        }
            });
        }

        private void OnMenuPop(object sender, EventArgs args)
        {
            // Unsubscribing first makes the pop happen only once.
            this.FocusIn -= OnMenuPop;
	        Root.Instance.MenuStack.Pop();
        }

        /// <summary>
        /// The back key is routed to the close button, so it runs the same fade-and-pop path.
        /// </summary>
        public override InteractiveObject BackKeyHandler
        {
            get { return this.btnClose; }
        }
    }
}
