/*
 * A button that loads a character model into its render clip, sets its nested unlock button's
 * label ID, and keeps the loaded character object.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Utils;

namespace UserInterface.MovieClips
{
    public class ButtonLimitedCharacter : Components.UIButton
    {
        public MovieClip fx;
        public Components.UIButton btnUnlock;
        public MovieClip render;

        GameObject characterObject;

        public ButtonLimitedCharacter() : base()
        {
            btnUnlock.LabelID = "UI.UnlockButton";
        }

        public void SetCharacter(Game.DataTables.CharacterData characterData)
        {
            characterObject = FlashTools.LoadCharacter(render, characterData);
            // The loaded character's animator is disabled with the "pose_curious" clip, so the
            // button shows that fixed pose.
            characterObject.GetComponent<Game.Characters.Animators.CharacterAnimationController>().DisableAnimatorWithClip("pose_curious");
        }
    }
}
