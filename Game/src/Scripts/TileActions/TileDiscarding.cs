/*
 * Runs the discard step for one tile. Init stores the delay and whether a falling flyer is wanted.
 * When the tile action fires, the tile raises its being-discarded notice, hides its meshes and can
 * ask the global EventManager for a flyer. The flyer's template is looked up in the item data
 * table by the tile's Tag name. The flyer travels from the tile's world position to that position
 * shifted by a parallax offset.
 */
using Ixtarex.Aspects;
using Game.DataTables;
using Game.Flyer;
using Game.Scripts.Conditions;
using Game.Scripts.Events;

namespace Game.Scripts.TileActions
{
    [Ixtarex.Engine.Component("Scripts/TileDiscarding", true)]
    public class TileDiscarding : TileAction, IFastAccess
    {
        /// <summary>
        /// Built with its defaults, and only Delay is overwritten in Init, so the flyer gets the
        /// default 0.75 s duration and no random offset curve.
        /// </summary>
        TileDiscardingSettings settings = new TileDiscardingSettings();
        bool createFallFlyer;
        public void Init(Ixtarex.Engine.Time? delay, System.Action<Tile> onCollectionComplete, bool createFallFlyer)
        {
            // The provider type is fixed to User, so callers of this Init cannot choose it.
            base.Init(delay, onCollectionComplete, TapLogic.ClusterProviderType.User);
            this.createFallFlyer = createFallFlyer;
            settings.Delay = delay ?? Ixtarex.Engine.Time.Zero;
        }
        protected override void OnTileAction()
        {
            Tile.InvokeBeingDiscarded();
            Tile.DisableMeshes();
            if (createFallFlyer)
            {
                var eventManager = this.World.GetGlobalComponent<EventManager>();
                // The null-conditional call means no flyer is made when nothing is subscribed to
                // CreateFlyer.
                eventManager.CreateFlyer?.Invoke(CreateFlyerParameters(), null);
            }
        }
        EventManager.FlyerParameters CreateFlyerParameters()
        {
            string tag = this.GetComponent<Game.Components.Tag>()?.TagName;
            return new EventManager.FlyerParameters
            {
                TemplateFilename = GetFlyerTemplate(tag),
                StartPosition = new FlyerPosition(GameObject.WorldPosition),
                TargetPosition = new FlyerPosition(GetFlyerTargetWorldPosition()),
                FlyDurationOverride = settings.FlyerDuration,
                UseRandomOffsetCurve = settings.UseRandomOffsetCurve,
            };
        }
        string GetFlyerTemplate(string tileTag)
        {
            var itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            ItemData itemData = null;
            // A null tag, or a tag missing from the table, leaves itemData null, so the returned
            // template is null.
            if (tileTag != null)
                itemDataTable.Items.TryGetValue(tileTag, out itemData);
            return itemData?.FlyerTemplate;
        }
        Ixtarex.Engine.Vector3 GetFlyerTargetWorldPosition()
        {
            Ixtarex.Engine.Vector3 worldParallaxOffset = settings.FlyerParallaxOffset.CalculateParallax(GameObject.WorldPosition);

            return GameObject.WorldPosition + worldParallaxOffset;
        }

        protected override void OnTileActionIntermezzo() { }
    }

    public class TileDiscardingSettings
    {
        public Ixtarex.Engine.Time Delay { get; set; } = Ixtarex.Engine.Time.Zero;
        public Ixtarex.Engine.Time FlyerDuration { get; set; } = Ixtarex.Engine.Time.FromSeconds(seconds: 0.75f);
        public bool UseRandomOffsetCurve { get; set; } = false;
        public ParallaxVector2 FlyerParallaxOffset { get; set; } = new ParallaxVector2();
    }
}
