using Ixtarex.Engine.UI.Diagnostics;

namespace Game.Components.CampaignMap
{
    public static class MapDarkeningCheat
    {
        public enum State
        {
            /// <summary>
            /// Darkening in campaign map is activated based on config values.
            /// </summary>
            Default,
            
            /// <summary>
            /// Darkening in campaign map is forced on.
            /// </summary>
            On,
            
            /// <summary>
            /// Darkening in campaign map is forced off.
            /// </summary>
            Off,
        }
        
        /// <summary>
        /// Fired on every assignment, even when the new state equals the old one.
        /// </summary>
        public static System.Action OnChanged;

        [Debug("Debug")]
        public static State MapDarkening
        {
            get => mapDarkening;
            set
            {
                mapDarkening = value;
                OnChanged?.Invoke();
            }
        }

        public static bool IsDefault => MapDarkening == State.Default;
        public static bool IsOn => MapDarkening == State.On;
        
        /// <summary>
        /// Starts as Default, the first enum member, so the config decides until the cheat is
        /// changed.
        /// </summary>
        private static State mapDarkening;
    }
}
