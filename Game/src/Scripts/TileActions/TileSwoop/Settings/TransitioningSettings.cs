/*
 * Pairs the settings for the position and scale transitions a swooping tile runs.
 */
using Game.Transitions;

namespace Game.Scripts.TileActions.TileSwoop.Settings
{
    public class TransitioningSettings
    {
        public RelativePositionSettings PositionSettings { get; set; } = new RelativePositionSettings();
        public ScaleSettings ScaleSettings { get; set; } = new ScaleSettings();
    }
}
