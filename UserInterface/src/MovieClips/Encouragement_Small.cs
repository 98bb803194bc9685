/*
 * When added to the stage, this encouragement loads the juice-text FX template into itself and
 * turns looping off on its embedded animator, so the effect plays once. It then starts a UI sound
 * through the global audio component, skipping the sound when that component is absent.
 */
using Game.DataTables;
using static Ixtarex.Collections.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.VSS;
using System;

namespace UserInterface.MovieClips
{
    public class Encouragement_Small : EncouragementText
    {
        public Encouragement_Small()
            : base()
        {
            // The handler stays subscribed, so each stage add creates the text and plays the sound
            // again.
            AddedToStage += Encouragement_Small_AddedToStage;
        }

        private void Encouragement_Small_AddedToStage(object sender, EventArgs e)
        {
            CreateText();
            PlaySfx();
        }

        private void CreateText()
        {
            var text = LoadTemplate();
            // The template must carry an EmbeddedAnimatorComponent, since the result is used
            // without a null check.
            var embeddedAnimatorComponent = text.GetComponent<EmbeddedAnimatorComponent>();
            embeddedAnimatorComponent.Loop = false;
        }

        private GameObject LoadTemplate() => FlashTools.LoadTemplate(this, "Templates/FX/fx_juicetext.tx");

        private void PlaySfx()
        {
            Root.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_ui_panel_awesome");
        }
    }

}
