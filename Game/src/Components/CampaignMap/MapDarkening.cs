/*
 * Turns campaign-map darkening on or off by switching the current location's regions, the grayout
 * eraser and the grayscale post-process together. The debug cheat decides when it forces a state,
 * and the config flag decides otherwise. Observer events apply all three parts, while a cheat
 * change skips the location regions.
 */
using Game.Components.PostProcess;
using Game.DataTables;
using Game.Grayout;
using Game.Scripts;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.CampaignMap
{
    [ComponentAttribute("Components/Campaign map/Map Darkening", false)]
    public class MapDarkening : Component
    {
        public GrayoutEraser GrayoutEraser { get; set; }

        private GrayoutGrayscale grayoutGrayscale;
        private Map map;
        private MapDarkeningObserver observer;

        /// <summary>
        /// Default defers to the config; On forces true and Off forces false.
        /// </summary>
        private bool IsEnabled => MapDarkeningCheat.IsDefault
            ? World.GetGlobalComponent<ConfigDataTable>().Config.EnableMapDarkening
            : MapDarkeningCheat.IsOn;

        public override void OnStart()
        {
            this.grayoutGrayscale = World.GetGlobalComponent<GrayoutGrayscale>();
            this.map = World.GetGlobalComponent<MainMenuLogic>().Map;
            this.observer = new MapDarkeningObserver();

            this.observer.Start();
            this.observer.OnUpdate += UpdateEnabled;

            MapDarkeningCheat.OnChanged += OnCheatChanged;
        }

        /// <summary>
        /// Removes the handlers that OnStart added. If OnStart never ran, observer is null and this
        /// throws.
        /// </summary>
        public override void OnStop()
        {
            this.observer.Stop();
            this.observer.OnUpdate -= UpdateEnabled;

            MapDarkeningCheat.OnChanged -= OnCheatChanged;
        }

        private void UpdateEnabled() => SetEnabled(IsEnabled);

        private void SetEnabled(bool value)
        {
            SetLocationsEnabled(value);
            SetGrayoutEraserEnabled(value);
            SetGrayoutGrayscaleEnabled(value);
        }

        private void OnCheatChanged()
        {
            var enabled = IsEnabled;
            SetGrayoutEraserEnabled(enabled);
            SetGrayoutGrayscaleEnabled(enabled);
        }

        private void SetLocationsEnabled(bool value)
        {
            // Does nothing when the map has no current location.
            map.CurrentLocation?.SetRegionsEnabled(value);
        }

        /// <summary>
        /// GrayoutEraser must be assigned before any update, or this throws.
        /// </summary>
        private void SetGrayoutEraserEnabled(bool value) => GrayoutEraser.Enabled = value;
        private void SetGrayoutGrayscaleEnabled(bool value) => this.grayoutGrayscale.SetPostProcessEnabled(value);
    }
}
