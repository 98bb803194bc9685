/*
 * Resizes an item by health. The current health picks an entry in ScaleLevels, and that entry
 * multiplies the local scale and collider radius captured in OnCreate. The tile radius then
 * follows the collider.
 */
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Scripts.Destructible
{
    [Component("Scripts/Destructible/Scaling Destructible Item")]
    public class ScalingDestructibleItem : DestructibleItem
    {
        public List<float> ScaleLevels { get; set; }
        /// <summary>
        /// Each scale entry is one health level; a null list gives zero.
        /// </summary>
        public override int MaximumHealth => ScaleLevels?.Count ?? 0;
        private float circleColliderOriginalRadius = 1.0f;
        private Vector3 originalScale = Vector3.One;
        private CircleCollider2D circleCollider = null;

        protected override void OnCreate()
        {
            circleCollider = GetComponent<CircleCollider2D>();
            // Originals are captured before base setup so that every later refresh scales from
            // them rather than from an already scaled value.
            circleColliderOriginalRadius = circleCollider?.Radius ?? 1.0f;
            originalScale = GameObject.LocalScale;
            base.OnCreate();
        }
        
        protected override void RefreshItem()
        {
            if (Destroyed || GameObject.Parent == null)
                return;
            if (CurrentHealth > 0)
            {
                if (circleCollider != null)
                {
                    // Health 1 uses ScaleLevels[0]; for example, radius 1.0 with levels [0.5, 1.0]
                    // at health 1 gives 0.5.
                    circleCollider.Radius = circleColliderOriginalRadius * ScaleLevels[CurrentHealth - 1];
                }
                GameObject.LocalScale = originalScale * ScaleLevels[CurrentHealth - 1];
            }

            Tile tile = GetComponent<Tile>();
            if (tile != null)
            {
                // With no collider, the tile radius is set to 0.
                tile.Radius = circleCollider?.Radius ?? 0;
            }
        }
    }
}
