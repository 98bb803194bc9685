/*
 * Copies a ColorMixerData onto a ColorMixer and its tank, mix and repainter components. Init wraps
 * this in a short-lived initializer instance. The mixer's sub-components must already be assigned,
 * because each one is dereferenced without a check.
 */
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    public class ColorMixerInitializer
    {
        public ColorMixer ColorMixer { get; set; }
        public ColorMixerData Data { get; set; }

        public static void Init(ColorMixer colorMixer, ColorMixerData data)
        {
            ColorMixerInitializer initializer = new ColorMixerInitializer()
            {
                ColorMixer = colorMixer,
                Data = data,
            };

            initializer.InitColorMixerFromData();
        }

        public void InitColorMixerFromData()
        {
            // With no data, the mixer keeps whatever values its components already hold.
            if (Data == null)
            {
                return;
            }

            ColorMixer.Data = Data;
            ColorMixer.TankLeft.BallColor = Data.TankLeftBallColor;
            ColorMixer.TankLeft.RequiredBallCount = Data.TankLeftRequiredBallCount;
            ColorMixer.TankRight.BallColor = Data.TankRightBallColor;
            ColorMixer.TankRight.RequiredBallCount = Data.TankRightRequiredBallCount;
            ColorMixer.Mix.BallColor = Data.MixBallColor;
            ColorMixer.Repainter.BallColor = Data.MixBallColor;
            ColorMixer.Repainter.TargetBallCount = Data.RepaintTargetBallCount;
        }

        /// <summary>
        /// Marks the mixer's Data and its parent object's LocalPosition as overridden, so the
        /// parent object must exist.
        /// </summary>
        public void SetColorMixerPropertiesOverriden()
        {
            ColorMixer.SetPropertyOverriden("Data");
            ColorMixer.GameObject.Parent.SetPropertyOverriden("LocalPosition");
        }
    }
}
