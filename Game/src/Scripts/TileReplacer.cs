/*
 * Replaces the tile on its game object with a newly spawned tile after a delay, with a visual
 * effect. ReplaceWithSpawnableGameObject requests the effect, then calls Init from
 * DelayedComponent. When OnDelayEnded runs, a spawnable tile is created, the effect moves onto it,
 * and the level swaps the old tile for the new one. The vfx field links the effect callback to the
 * delay's end.
 */
using Game.Scripts.Events;
using Game.Scripts.Spawning;
using Game.Scripts.Stages;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class TileReplacer : DelayedComponent, IFastAccess
    {
        public string ReplaceVfxTemplateFileName { get; set; }

        private GameObject vfx;

        public void ReplaceWithSpawnableGameObject()
        {
            // If the game object is missing or disposed, no effect is requested and Init is not
            // called.
            if (GameObject == null || GameObject.IsDisposed())
            {
                var error = string.Format("{0} is null or disposed ", GameObject)
                            + "then cannot ReplaceWithSpawnableGameObject";
                return;
            }

            // If the effect callback has not run by the time OnDelayEnded runs, vfx is still null
            // and ChildVfxTo leaves it alone.
            CreateVfx();
            Init();
        }

        protected override void OnDelayEnded()
        {
            var newTile = CreateSpawnableTile();
            // No replacement happens if spawning returns nothing or the spawned object has no
            // Tile.
            if (newTile == null) return;
            ChildVfxTo(newTile.GameObject);
            ReplaceTargetWith(newTile);
        }

        private Tile CreateSpawnableTile()
        {
            return SpawningPointHelper.CreateSpawnableGameObject()?.GetComponent<Tile>();
        }

        private void CreateVfx()
        {
           GameApplication.Instance.World.GetGlobalComponent<EventManager>().CreateVFX.Invoke(ReplaceVfxTemplateFileName,
                                                GameObject.WorldPosition,
                (vfx)=>{
                    this.vfx = vfx;
                    // The effect is attached to this object as soon as it exists, so it stays with
                    // the old tile until it moves to the replacement.
                    ChildVfxTo(GameObject);
                });
        }

        private void ReplaceTargetWith(Tile newTile)
        {
            var level = GameApplication.Instance.World.GetGlobalComponent<Level>();
            level.ReplaceTile(newTile,GetComponent<Tile>(),true,true,false);
        }

        private void ChildVfxTo(GameObject parent)
        {
            // Reparenting resets the local position to zero, so the effect sits at its parent's
            // origin.
            if (vfx != null)
            {
                vfx.Parent = parent;
                vfx.LocalPosition = Vector3.Zero;
            }
        }
    }
}
