/*
 * Positions a tappable reminder over a character bubble on the home panel and keeps it there on
 * every ticker frame. The constructor wires three handlers. A tap forwards the bubble to the main
 * menu. The bubble leaving the stage detaches the reminder. Each tick converts the bubble's
 * position into the reminder's parent space and nudges wide reminders toward the screen centre.
 * The tick handler unsubscribes itself once the reminder or the bubble loses its parent, and
 * nothing subscribes it again.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Buttons;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [BindComponent]
    public class HomePanel_ActionReminder: MovieClip
    {
        private HomePanel_CharacterButton bubble;

        public HomePanel_ActionReminderText textReminder = null;

        public HomePanel_ActionReminder(HomePanel_CharacterButton bubble)
        {
            this.bubble = bubble;

            this.TouchTap += HomePanel_ActionReminder_TouchTap;
            Ticker.Instance.Tick += Instance_Tick;
            bubble.RemovedFromStage += Bubble_RemovedFromStage;

        }

        /// <summary>
        /// Detaching here makes the next tick find Parent null and drop the ticker subscription.
        /// </summary>
        private void Bubble_RemovedFromStage(object sender, EventArgs e)
        {
            Parent?.RemoveChild(this);
        }

        private void HomePanel_ActionReminder_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            (Root.Instance.MenuStack.GetMenuByType(typeof(Screens.MainMenu)) as Screens.MainMenu).OnCharacterButtonTapped(bubble, touchEvent);
        }

        /// <summary>
        /// Stops for good once detached, since only the constructor adds this handler.
        /// </summary>
        private void Instance_Tick(object sender, EventArgs e)
        {
            if (Stage == null || Parent == null || bubble == null || bubble.Parent == null)
            {
                Ticker.Instance.Tick -= Instance_Tick;
                return;
            }

            // Re-added to the same parent on every tick rather than once.
            Parent.AddChild(this);

            // The bubble's X and Y are in its parent's space, so they go through global
            // coordinates to land in the reminder's parent space.
            Vector2 globalPosition = new Vector2(bubble.X, bubble.Y);
            globalPosition = bubble.Parent.LocalToGlobal(globalPosition);


            Vector2 localPosition = Parent.GlobalToLocal(globalPosition);
            X = localPosition.X;
            Y = localPosition.Y;

            // For a 700-wide reminder over a bubble in the left half of the viewport, X moves
            // right by 700/2 - 100 = 250. In the right half it moves left by 700/2 - 110 = 240.
            if (Width > 500f)
            {
                if (globalPosition.X < Stage.GlobalViewport.Width / 2f)
                {
                    X += Width / 2f - 100f;
                }
                else
                {
                    X -= Width / 2f - 110f;
                }
            }

        }
    }
}
