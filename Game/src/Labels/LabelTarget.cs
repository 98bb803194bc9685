/*
 * Holds a label target's settings: a selector for a material texture parameter, and a texture size
 * that defaults to 64 by 64. Editor verbs add text, tile or movie clip parts to the same game
 * object. The component listens to its selector's value change event and re-raises it as property
 * changes for both the selector and the parameter it yields. Whenever the selector is replaced,
 * that subscription moves to the new one.
 */
using Game.Scripts;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;

namespace Game.Labels
{
    [Component("Labels/Label target", false)]
    public class LabelTarget : Component
    {

        private MaterialParameterSelector materialParameterSelector = new MaterialParameterSelector();

        public LabelTarget()
        {
            // The default selector is subscribed here, since the setter below only moves the
            // handler when a different selector is assigned.
            materialParameterSelector.OnValueChanged += TextureParameterSelectorValueChanged;
        }

        [AllowNull(false)]
        public MaterialParameterSelector TextureParameterSelector
        {
            get => materialParameterSelector;
            set
            {
                var oldMaterialParameterSelector = materialParameterSelector;
                // Handlers move only when NotifySet reports a change, so assigning the same
                // selector again does not subscribe it twice.
                if (NotifySet(ref materialParameterSelector, value))
                {
                    if (oldMaterialParameterSelector != null)
                    {
                        oldMaterialParameterSelector.OnValueChanged -= TextureParameterSelectorValueChanged;
                    }
                    if (materialParameterSelector != null)
                    {
                        materialParameterSelector.OnValueChanged += TextureParameterSelectorValueChanged;
                    }
                }

            }
        }

        /// <summary>
        /// Reads through the selector, so its value changes with the selection; the handler below
        /// raises a change for it as well.
        /// </summary>
        public IMaterialParameter TextureParameter => TextureParameterSelector.Value;

        private int textureWidth = 64;
        public int TextureWidth
        {
            get => textureWidth;
            set => NotifySet(ref textureWidth, value);
        }

        private int textureHeight = 64;
        public int TextureHeight
        {
            get => textureHeight;
            set => NotifySet(ref textureHeight, value);
        }

        [Verb]
        public void AddText()
        {
            GameObject.AddComponent<LabelText>();
        }

        [Verb]
        public void AddTile()
        {
            GameObject.AddComponent<LabelTile>();
        }

        [Verb]
        public void AddMovieClip()
        {
            GameObject.AddComponent<LabelMovieClip>();
        }

        private void TextureParameterSelectorValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged("TextureParameterSelector");
            OnPropertyChanged("TextureParameter");
        }

    }
}
