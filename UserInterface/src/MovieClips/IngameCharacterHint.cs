/*
 * In-game hint clip that shows a left item icon, an optional result icon, and either a second item
 * icon or an amount text. It then animates in, waits and removes itself. The constructor only
 * stores the arguments. All setup happens in the one-shot added-to-stage handler, so the child
 * clips are filled only once the hint joins the stage.
 */
using Game.DataTables;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine;

namespace UserInterface.MovieClips
{
    public class IngameCharacterHint : MovieClip
	{
        public Textfield textAmount;
        public MovieClip icon0;
        public MovieClip icon1;
        public MovieClip  iconResult;

        bool isMergingTwoPowerups;
        string textOrIconRightId;
        string iconLeftId;
        string iconResultId;

        public IngameCharacterHint(bool IsMergingTwoPowerups, string TextOrIconRightId, string IconLeftId, string IconResultId)
        {
            isMergingTwoPowerups = IsMergingTwoPowerups;
            // In merge mode this holds an item id for icon1; otherwise it holds the HTML text for
            // the amount label.
            textOrIconRightId = TextOrIconRightId;
            iconLeftId = IconLeftId;
            iconResultId = IconResultId;
            AddedToStage += IngameCharacterHint_AddedToStage;
        }

        private void IngameCharacterHint_AddedToStage(object sender, System.EventArgs e)
        {
            AddedToStage -= IngameCharacterHint_AddedToStage;
            if(isMergingTwoPowerups)
            {
                GotoAndStop("merge");
                FlashTools.LoadItem(icon1, textOrIconRightId);
            }
            else
            {
                GotoAndStop("amount");
                textAmount.HtmlText = textOrIconRightId;
            }
            FlashTools.LoadItem(icon0, iconLeftId);
            if(!string.IsNullOrEmpty(iconResultId))
            {
                FlashTools.LoadItem(iconResult, iconResultId);
            }

            // The hint tweens in from the (0.01, 0.01) properties over 250. On completion, a
            // closing tween created with 2500 runs back to those properties, and its completion
            // removes the hint from its parent.
            TweenProperties tp = new TweenProperties((0.01f, 0.01f));
            tp.OnComplete += (o) =>
            {
                TweenProperties tp_closing = new TweenProperties((0.01f, 0.01f), 2500);
                tp_closing.OnComplete += (obj) =>
                {
                    Parent.RemoveChild(this);
                };
                Tween.To(this, 250f, tp_closing);
            };
            Tween.From(this, 250f, tp);
        }
    }
}
