/*
 * Shows a button with a 3D model of a character and its unlock progress as a bar and fraction
 * text, or a "coming soon" placeholder model. The public Init and SetProgress go through the
 * private Init, which stores the character and starts Refresh unless the current load makes a
 * reload pointless. Refresh loads either the placeholder template or the character into render and
 * keeps the load task in characterObj, which is the state the guard inspects.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Filters;

using Game.Utils;
using UserInterface.Components;
using Game.DataTables;

namespace UserInterface.MovieClips
{
    public class CharacterUnlockProgressText : UserInterface.Components.UITextField
    {
    }

    public class CharacterUnlockProgressBar : UserInterface.Components.UIProgressBar
    {
    }

    public class CharacterUnlockProgress : UserInterface.Components.UIButton
    {
        public Ixtarex.Engine.UI.Flash.Display.MovieClip bg;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip render;
        public UserInterface.Components.UIProgressBar progressBar;
        public UserInterface.Components.UITextField textProgress;

        /// <summary>
        /// The most recent model load. The guard in Init reads it to decide whether a new load is
        /// needed.
        /// </summary>
        private Task<Ixtarex.Engine.GameObject> characterObj;
        private CharacterData character;

        public CharacterUnlockProgress()
        {
            progressBar.SetInitValue(0f);
            AddFrameScript(0, Ixtarex.Engine.UI.Flash.Display.MovieClip.StopScript);
            Stop();
        }

        private bool Init(CharacterData character)
        {
            // Returns false, skipping the reload, when the last load was neither canceled nor
            // faulted and is either still running, for any character, or finished with a model
            // that is still attached, not disposed and for the same character id. No task, a
            // failed load, a detached or disposed model, or a different character leads to a
            // reload.
            if (!(characterObj?.IsCanceled ?? true) && !characterObj.IsFaulted
                    && (!characterObj.IsCompleted || characterObj.Result != null && characterObj.Result.Parent != null && !characterObj.Result.IsDisposed() && this.character?.Id == character.Id))
                return false;

            this.character = character;

            Refresh();

            return true;
        }

        public void Init(CharacterData character, int prev, int next, int value)
        {
            // The bar and text are set only when a reload happened, so repeating Init for the same
            // character leaves the current values alone.
            var inited = Init(character);
            if (!inited)
                return;

            // With prev 100, next 200 and value 150, the bar gets 0.5 and the text shows 50 of
            // 100.
            progressBar.SetInitValue(GameMathExtension.InvLerpClamped(prev, next, value));
            textProgress.Label = Root.Instance.Localization.FormatString(new LocId("UI.Fraction"), value - prev, next - prev);
        }
        public void SetProgress(CharacterData character,int prev, int next, int value)
        {
            // The guard's result is ignored here, so the bar and text are updated even when no
            // reload happens.
            Init(character);
            progressBar.Value = GameMathExtension.InvLerpClamped(prev, next, value);
            textProgress.Label = Root.Instance.Localization.FormatString(new LocId("UI.Fraction"), value - prev, next - prev);
        }

        /// <summary>
        /// Callers don't await this. characterObj is assigned before the first await, so the guard
        /// sees the pending load at once.
        /// </summary>
        public async void Refresh()
        {
            if (character == null)
            {
                const float scale = 12f;

                characterObj = FlashTools.LoadTemplateAsync(render, "Templates/UIParticles/Coming_soon_character.tx", scale, true);
                await characterObj;

                var bdae = render.Children.OfType<BdaeDisplay>().FirstOrDefault();
                if (bdae != null)
                {
                    // Raises the camera in proportion to the template scale, 6 × 12 = 72.
                    bdae.CameraPosY = 6f * scale;
                    bdae.FadeEnabled = true;
                }
            }
            else
            {
                characterObj = FlashTools.LoadCharacterAsyncAndContinueWith(render, character);

                var characterInstance = await characterObj;
                var characterAnimator = characterInstance?.GetComponent<Game.Characters.Animators.CharacterAnimationController>();

                // Holds the loaded model on the "pose_neutral" clip. A missing model or animator
                // is skipped.
                characterAnimator?.DisableAnimatorWithClip("pose_neutral", 10f);
            }
        }
        public string GetCharacterId()
        {
            // Gives an empty string for the coming-soon state, where character is null.
            return character == null 
                ? string.Empty 
                : character.Id;
        }
        public void InitComingSoon()
        {
            // Clearing character makes Refresh load the placeholder template. This path calls
            // Refresh directly, without the Init guard.
            bg.Desaturate();
            progressBar.Visible = false;
            textProgress.LabelID = "UI.ComingSoon";
            character = null;
            Refresh();
        }
    }
}
