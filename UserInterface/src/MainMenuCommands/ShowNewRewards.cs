/*
 * Plays a fly-in animation for each pending reward on the main menu. Each reward is placed on the
 * top layer and waits until no transition cover remains on the stage. It then pulses with a
 * particle trail and tweens to a target slot: the life icon for infinite-lives rewards, otherwise
 * the start button. An impact effect plays on that slot, and the reward is removed and disposed.
 * Input is blocked for the whole run, and the shared RewardToShow list is cleared only after the
 * loop has gone through every reward.
 */
using System.Linq;
using System.Threading.Tasks;
using Game.Scripts;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Utils;

namespace UserInterface.MainMenuCommands
{
    internal class ShowNewRewards : AsyncCommand
    {
        private readonly Screens.MainMenu mainMenu;

        public ShowNewRewards(Screens.MainMenu mainMenu)
        {
            this.mainMenu = mainMenu;
        }

        public override bool CanExecute()
        {
            return Screens.MainMenu.RewardToShow.Any();
        }

        public override async Task ExecuteAsync()
        {
            using (FlashTools.BlockInput(this))
            {
                foreach (var reward in Screens.MainMenu.RewardToShow)
                {
                    // A reward with no parent is new to the screen, so it gets the fade-and-bounce
                    // entrance before flying. One that already has a parent is only moved to the
                    // top layer, with no entrance animation.
                    if (reward.Parent == null)
                    {
                        Layers.TopLayer.AddChild(reward);
                        ShowRewardOnStartingPosition(reward);
                    }
                    else
                    {
                        Layers.TopLayer.AddChild(reward);
                    }
                    // Polls every 100 ms while a child named transitionCover is on the stage, so
                    // the flight starts only once the screen transition has finished.
                    while (Root.Instance.Stage.GetChildByName("transitionCover") != null)
                    {
                        await Task.Delay(100);
                    }

                    FlashTools.AnimatePulse(reward, 200, 1);
                    FlashTools.LoadTemplate(reward, "Templates/UIParticles/ItemTrail.tx", null, false, 150f, 0f,
                        FlashTools.DisplayAlign.FIT, false, false, true);

                    DisplayObjectContainer endSlot;
                    if (reward.Reward.Reward is Game.Components.LifeManager.InfiniteLivesItemTimeData)
                    {
                        endSlot = Topbar.Instance.topbarLife.icon;
                    }
                    else
                    {
                        endSlot = mainMenu.btnStart;
                    }


                    await Task.Delay(500);
                    // The end position is read after the 500 ms pause. It converts the slot's
                    // local origin into top-layer coordinates, so the tween targets are in the
                    // same space as the reward's parent.
                    var endPos = FlashTools.LocalToOtherLocal(endSlot, Layers.TopLayer, Vector2.Zero);

                    // X and Y run over the same 250 ms with different sine easings (in for X, out
                    // for Y), giving a curved path. Only the Y tween is awaited because both
                    // finish together.
                    var tp = new TweenProperties(new { X = endPos.X }, 0, Sine.EaseIn);
                    Tween.To(reward, 250, tp);
                    tp = new TweenProperties(new { Y = endPos.Y }, 0, Sine.EaseOut);
                    await Tween.To(reward, 250, tp).WhenComplete();
                    FlashTools.LoadTemplate(endSlot, "Templates/UIParticles/ItemImpact.tx", null, false, 150f, 0f,
                        FlashTools.DisplayAlign.FIT, false, false, false);

                    reward.Parent.RemoveChild(reward);
                    reward.Dispose();
                }

                Screens.MainMenu.RewardToShow.Clear();
            }
        }

        /// <summary>
        /// Places the reward at the horizontal centre, three quarters down the viewport, invisible
        /// at half scale. It then fades in over 200 ms and bounces to full scale over 400 ms. Being
        /// async void, it hands control back to ExecuteAsync at its first await, so these entrance
        /// tweens run while the loop carries on.
        /// </summary>
        private async void ShowRewardOnStartingPosition(LevelCompletedReward reward)
        {
            reward.X = Root.Instance.LocalViewport.Width / 2;
            reward.Y = Root.Instance.LocalViewport.Height * 0.75f;
            reward.Alpha = 0;
            reward.ScaleX = reward.ScaleY = 0.5f;
            Tween.To(reward, 200, new { Alpha = 1f });
            Tween.To(reward, 400, new TweenProperties(null) { ToValues = new { ScaleX = 1f, ScaleY = 1f }, Ease = Bounce.EaseOut });
            await Task.Delay(800);
        }
    }
}
