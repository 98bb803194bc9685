/*
 * Shows the health state by shifting texture coordinates on each listed material. The offset comes
 * from UvOffsets[health - 1], and the list length sets the maximum health.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.Destructible
{
    [Component("Scripts/Destructible/UV Changing Destructible Item")]
    public class UvChangingDestructibleItem : DestructibleItem
    {
        public List<Vector2> UvOffsets { get; set; }
        public override int MaximumHealth => UvOffsets?.Count ?? 0;
        
        [AllowNull(false)]
        public List<MaterialComponent> Materials { get; set; } = new List<MaterialComponent>();

        public override void OnStart()
        {
            // Applies the offset for the starting health when the component starts.
            RefreshItem();
        }

        protected override void RefreshItem()
        {
            if (CurrentHealth > 0 && CurrentHealth <= MaximumHealth)
            {
                foreach (var material in Materials)
                {
                    var uvOffset = UvOffsets[CurrentHealth - 1];
                    // Written under both property names, so a shader reading either one receives
                    // the offset.
                    material.SetPropertyValue("TexOffset", uvOffset);
                    material.SetPropertyValue("_TexOffset", uvOffset);
                }
            }
        }
    }
}
