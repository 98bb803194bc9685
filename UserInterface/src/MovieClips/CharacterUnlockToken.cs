/*
 * Defines a UI control that displays a character on an unlock token, along with empty MovieClip
 * and UITextField subclasses that add no members of their own. SetCharacter passes the render clip
 * and the character data to FlashTools for asynchronous loading. When loading completes, it calls
 * DisableAnimatorWithClip on the loaded object with the pose_neutral clip.
 */
using System.Reactive.Subjects;
using Game.Characters.Animators;
using Game.DataTables;
using Ixtarex.Logs;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class CharacterUnlockToken : Ixtarex.Engine.UI.Controls.Control
    {
        /// <summary>
        /// None of the three clips is assigned in this class. Only render is used here, as the
        /// container the character loads into.
        /// </summary>
        public MovieClip bg;
        public MovieClip render;
        public MovieClip chain;
        public void SetCharacter(CharacterData character)
        {
            // The callback may run after SetCharacter returns. If obj or its
            // CharacterAnimationController is null, the null-conditional calls make the callback
            // do nothing.
            FlashTools.LoadCharacterAsyncAndContinueWith(render, character, false, null, (obj, b) =>
            {
                var charAnimating = obj?.GetComponent<CharacterAnimationController>();
                charAnimating?.DisableAnimatorWithClip("pose_neutral", 10.0f);
            });
        }
    }
    /// <summary>
    /// These MovieClip subclasses declare no members and behave exactly like their base.
    /// </summary>
    public class FX_Glow_Bg : Ixtarex.Engine.UI.Flash.Display.MovieClip
    {
    }
    public class AnimPopupRay : Ixtarex.Engine.UI.Flash.Display.MovieClip
    {
    }
    public class _SPLASH_btn_round : Ixtarex.Engine.UI.Flash.Display.MovieClip
    {
    }
    /// <summary>
    /// Each text field type below is likewise empty and differs from UITextField only by its type
    /// name.
    /// </summary>
    public class ButtonTextGreen878 : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextGreen738 : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextGreen558 : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextGreen418 : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextBlue418 : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextBlue558 : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextRed418 : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextRed558 : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextConnectRed : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextConnectApple : UserInterface.Components.UITextField
    {
    }
    public class ButtonTextFacebook : UserInterface.Components.UITextField
    {
    }
    public class ButtonBuyText418 : UserInterface.Components.UITextField
    {
    }
    public class ButtonBuyText558 : UserInterface.Components.UITextField
    {
    }
    public class ButtonBuyText738 : UserInterface.Components.UITextField
    {
    }
}
