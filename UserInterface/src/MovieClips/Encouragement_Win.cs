/*
 * Shows the win title. The constructor anchors the clip vertically from the middle, offset by a
 * quarter of the viewport height, and tilts it by -5 degrees. On the first stage add it registers
 * a frame script that destroys the clip on its last frame index, then fills both nested text
 * fields with the localized win title.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.VSS;
using System;

namespace UserInterface.MovieClips
{
    public class Encouragement_Win : EncouragementText
    {
        public Encouragement_Win()
            : base()
        {
            // Example: an 800-unit viewport height gives an anchor offset of 200.
            Anchor(VerticalAnchor.Middle, Root.Instance.LocalViewport.Height * 0.25f);
            RotationZ = -5.0f;
            AddedToStage += Encouragement_Win_AddedToStage;
        }
        private void Encouragement_Win_AddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= Encouragement_Win_AddedToStage;

            // The clip removes itself once its animation reaches the end, so callers need not
            // dispose it.
            AddFrameScript(TotalFrames - 1, x => { FlashTools.KillDisplayObject(this); });

            // The text lives in a "textAnim" clip nested inside another "textAnim" clip.
            var ecouragement = ((DisplayObjectContainer)GetChildByName("textAnim") as MovieClip)?.GetChildByName("textAnim") as MovieClip;
            var tf = ecouragement?.GetChildByName("tf") as Textfield;
            var tf2 = ecouragement?.GetChildByName("tf2") as Textfield;
            tf2.HtmlText = tf.HtmlText = Root.Instance.Localization.FormatString("UI.WinTitle");

        }
    }
}
