/*
 * Shows one child mesh per health level: all meshes start disabled, and each refresh enables only
 * the one at index health minus one, so health 2 of 3 shows Meshes[1].
 */
using System.Collections.Generic;
using Game.Scripts;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.Destructible
{
    [Component("Scripts/Destructible/Mesh Changing Destructible Item", false)]
    internal class MeshChangingDestructibleItem : DestructibleItem, IFastAccess
    {
        [AllowNull(false)]
        public List<GameObject> Meshes { get; set; } = new List<GameObject>();

        public override int MaximumHealth => Meshes?.Count ?? 0;

        #region Engine Methods

        protected override void OnCreate()
        {
            Meshes.ForEach(m => m.Enabled = false);
            base.OnCreate();
        }

        public override void OnStart()
        {
            // Does not call the base OnStart, so health is not reset to its creation value here;
            // it only redraws.
            RefreshItem();
        }

        #endregion
        #region Public API

        protected override void RefreshItem()
        {
            // Health of zero, or above the mesh count, leaves the meshes as they were.
            if (CurrentHealth > 0 && CurrentHealth <= MaximumHealth)
            {
                for (int i = 0; i < Meshes.Count; i++)
                {
                    Meshes[i].Enabled = (i == CurrentHealth - 1);
                }
            }
        }

        #endregion
    }
}
