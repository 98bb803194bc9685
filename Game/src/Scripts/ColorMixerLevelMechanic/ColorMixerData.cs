/*
 * Holds the settings for one color mixer: each tank's ball color and required count, the mix color
 * and the repaint target count. ColorMixerInitializer copies MixBallColor to both the mix and the
 * repainter.
 */
using Game.Utils;
using Newtonsoft.Json;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    public class ColorMixerData
    {
        public string TemplateFileName => "Templates/Tiles/ColorMixer/ColorMixer.tx";
        public BallColorUtils.BallColor TankLeftBallColor { get; set; }
        public uint TankLeftRequiredBallCount { get; set; }
        public BallColorUtils.BallColor TankRightBallColor { get; set; }
        public uint TankRightRequiredBallCount { get; set; }
        public BallColorUtils.BallColor MixBallColor { get; set; }
        public uint RepaintTargetBallCount { get; set; }
    }
}
