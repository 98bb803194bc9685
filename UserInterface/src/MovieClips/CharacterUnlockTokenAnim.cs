/*
 * Animated control holding a CharacterUnlockToken that plays once and stops.
 */
using Game.Scripts;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
    public class CharacterUnlockTokenAnim : Control
    {
        public CharacterUnlockToken token;

        public CharacterUnlockTokenAnim()
        {
            // The stop script on the last frame index keeps the clip on its final frame instead of
            // looping.
            AddFrameScript(TotalFrames - 1, MovieClip.StopScript);
        }
    }
}
