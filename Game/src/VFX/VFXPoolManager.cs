/*
 * Creates one VFXPool per VFX data entry at start under a shared parent object, and filters out
 * effects disabled for the current VFX quality. It then serves CreateVFX events from EventManager
 * by spawning instances from the matching pool, creating pools on demand for unknown files. Pools
 * are keyed by id, which CreateVFX matches against the requested file name. On destroy it
 * unsubscribes and destroys every pool object.
 */
namespace Game.VFX
{
    using System.Collections.Generic;
    using System.Linq;
    using Game.BoardElements;
    using Game.Components;
    using Game.DataTables;
    using Game.Scripts.Events;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Util;

    /// <summary>
    /// Handles creation of VFX instance from objects in <see cref="VFXDataTable"/>. Once VFX ends it's lifetime it's being destroyed.
    /// </summary>
    public class VFXPoolManager : Ixtarex.Engine.Component
    {
        /// <summary>
        /// When set, CreateVFX_FromPool drops "fx_pop_simple" effects, but only while vfxQuality is
        /// below 3.
        /// </summary>
        public bool forceDisablePopFX { get; private set; } = false;

        private const string vfxPoolParentName = "VfxPool";
        private Dictionary<string, VFXPool> vfxPools = new Dictionary<string, VFXPool>();
        /// <summary>
        /// Holds 3 until OnStart reads the value from the performance settings.
        /// </summary>
        private int vfxQuality = 3;
        private GameObject poolParent = null;
        /// <summary>
        /// Ids of effects disabled at the current quality; CreateVFX matches them as substrings of
        /// the file name.
        /// </summary>
        private List<string> kvDisabledVfx;

        public override void OnStart()
        {
            VFXDataTable vfxDataTable = World.GetGlobalComponent<VFXDataTable>();
            GamePerformanceOptionApplier gameSettingComponents = World.GetGlobalComponent<GamePerformanceOptionApplier>();

            vfxQuality = gameSettingComponents.VfxQuality;
            // The disabled list must exist before the CreateVFX subscription below, because the
            // handler reads it.
            InitDisabledVfxList(vfxQuality);

            // The parent must exist before the pools are built, because InitVFXPool returns null
            // without it.
            poolParent = World.CreateObject(name: vfxPoolParentName);
            poolParent.Parent = World.Root;

            foreach (var vfxData in vfxDataTable.Items.Values)
            {
                InitVFXPool(vfxData);
            }

            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.CreateVFX += CreateVFX_FromPool;
        }

        public void ConfigurePopVFX(bool forceDisable)
        {
            forceDisablePopFX = forceDisable;
        }

        private void InitDisabledVfxList(int vfxQuality)
        {
            DisabledVfxDataTable disabledVfxDataTable = World.GetGlobalComponent<DisabledVfxDataTable>();
            kvDisabledVfx = new List<string>();
            foreach (var disabledVfxData in disabledVfxDataTable.Items.Values)
            {
                // Only entries whose category equals the quality exactly are disabled, not those
                // above or below it.
                if (disabledVfxData.vfxCategory == vfxQuality)
                {
                    kvDisabledVfx.Add(disabledVfxData.Id);
                }
            }
        }

        private VFXPool InitVFXPool(VFXData vfxData, bool createImmediately = false)
        {
            // Entries with an empty id or nothing to pre-pool get no pool, and the method returns
            // null for them.
            if (!string.IsNullOrEmpty(vfxData.Id) && vfxData.InstancesToPrePool > 0)
            {
                if (this.poolParent != null)
                {
                    var vfxPoolObject = World.CreateObject();
                    vfxPoolObject.Parent = this.poolParent;
                    vfxPoolObject.LocalPosition = Vector3.Zero;

                    // The extra arguments are passed to the VFXPool constructor as its data and
                    // immediate flag.
                    var vfxPool = vfxPoolObject.AddComponent<VFXPool>(vfxData, createImmediately);
                    // Dictionary.Add throws if two entries share the same id.
                    vfxPools.Add(vfxData.Id, vfxPool);

                    return vfxPool;
                }
            }

            return null;
        }

        public void DestroyVfxInstance(GameObject vfx)
        {
            // The pool is looked up by the instance template's source name; an instance with no
            // matching pool is ignored.
            if (vfxPools.TryGetValue(vfx.Template.SourceName, out VFXPool vfxPool))
            {
                vfxPool.DestroyVfxInstance(vfx);
            }
        }

        protected override void OnDestroy()
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            if (eventManager != null)
            {
                eventManager.CreateVFX -= CreateVFX_FromPool;
            }

            KillVFX();
        }

        private void CreateVFX_FromPool(string templateFilename, Vector3 startWorldPosition, System.Action<GameObject> gameObjectModifier)
        {
            // Disabled ids match by substring, so an id of "fx_spark" also blocks "fx_spark_big".
            if (string.IsNullOrEmpty(templateFilename) || kvDisabledVfx.Any(templateFilename.Contains) || (forceDisablePopFX && vfxQuality < 3 && templateFilename.Contains("fx_pop_simple")))
            {
                return;
            }

            if (!vfxPools.TryGetValue(templateFilename, out var vfxPool))
            {
                // An unknown file gets a pool on the fly, with the file name as id and immediate
                // pooling.
                vfxPool = InitVFXPool(new VFXData { Id = templateFilename }, createImmediately: true);
            }

            var vfxInstance = vfxPool.GetInstanceInPosition(startWorldPosition);

            // The modifier runs after the instance is placed and parented under its pool.
            gameObjectModifier?.Invoke(vfxInstance);
        }

        private void KillVFX()
        {
            foreach (var vfxPool in vfxPools.Values)
            {
                // Destroying each pool object before clearing the map leaves no pool reachable
                // from this manager.
                vfxPool.GameObject.Destroy();
            }

            vfxPools.Clear();
        }
    }
}
