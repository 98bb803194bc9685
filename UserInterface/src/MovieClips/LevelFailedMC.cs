/*
 * Holds the level-failed types: two plain text-field subclasses for the minus labels and a
 * broken-heart animation that starts stopped and holds on its last frame. The two animation
 * subclasses reuse that behavior unchanged.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Utils;

namespace UserInterface.MovieClips
{
    public class LevelFailedMinus : Components.UITextField
    {
    }

    public class LevelFailedMinusRed : Components.UITextField
    {
    }

    public class LevelFailedBrokenHeartAnimation : MovieClip
    {
        public Components.UITextField textMinus = null;

        public LevelFailedBrokenHeartAnimation() : base()
        {
            Stop();

            // The frame script is put on the final frame, index TotalFrames - 1, so playback stops
            // there instead of looping.
            AddFrameScript(TotalFrames - 1, new FrameScript(StopScript));
        }
    }

    public class LevelFailedBrokenEventHeartAnimation : LevelFailedBrokenHeartAnimation
    {
    }

    public class LevelFailedBrokenHeartLevelChallengeAnimation : LevelFailedBrokenHeartAnimation
    {
    }
}
