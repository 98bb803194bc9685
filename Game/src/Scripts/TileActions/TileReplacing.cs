/*
 * Replaces a tile either after running the full collecting behaviour or without it. With
 * collectBeforeReplace set, the action and intermezzo steps defer to TileCollecting. Otherwise the
 * tile plays its replace VFX, raises its being-replaced notice and hides its meshes, and the
 * intermezzo does nothing.
 */
using Game.Scripts.Conditions;
using Game.Scripts.TapLogic;

namespace Game.Scripts.TileActions
{
    [Ixtarex.Engine.Component("Scripts/TileReplacing", overwritable: true)]
    public class TileReplacing : TileCollecting
    {
        private bool collectBeforeReplace;

        public void Init(
            bool collectBeforeReplace,
            Ixtarex.Engine.Time? delay,
            System.Action<Tile> onCollectionComplete,
            bool createObjectiveFlyer,
            System.Action<string> onCollectionAnimationComplete,
            ClusterProviderType providerType,
            TileCollectionCondition[] conditions = null)
        {
            // This overload lets the caller opt into collecting first, while the shorter overload
            // always clears the flag.
            Init(delay, onCollectionComplete, createObjectiveFlyer, onCollectionAnimationComplete, providerType, conditions);
            this.collectBeforeReplace = collectBeforeReplace;
        }

        public void Init(
            Ixtarex.Engine.Time? delay,
            System.Action<Tile> onCollectionComplete,
            ClusterProviderType providerType)
        {
            this.collectBeforeReplace = false;
            base.Init(delay, onCollectionComplete, providerType);
        }

        protected override void OnTileAction()
        {
            if (this.collectBeforeReplace)
            {
                base.OnTileAction();
            }
            else
            {
                StartReplacingVfx();
                Tile.InvokeBeingReplaced();
                Tile.DisableMeshes();
            }
        }

        void StartReplacingVfx()
        {
            // The VFX template name is read from the tile itself, not from settings.
            string vfxTemplateName = Tile.ReplaceVfxTemplateName;
            CreateVfx(vfxTemplateName);
        }

        protected override void OnTileActionIntermezzo()
        {
            if (this.collectBeforeReplace)
            {
                base.OnTileActionIntermezzo();
            }
        }

        /// <summary>
        /// Replaces the inherited trigger so that it raises the being-replaced notice.
        /// </summary>
        protected override void TriggerTileAction()
        {
            this.Tile.InvokeBeingReplaced();
        }
    }
}
