/*
 * Swaps the sprite texture by health using StateTextures[health - 1], so the list length sets the
 * maximum health.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.Destructible
{
    [Component("Scripts/Destructible/Texture Changing Destructible Item")]
    public class TextureChangingDestructibleItem : DestructibleItem
    {
        [FileName("Texture", "*.tga;*.png")]
        public List<string> StateTextures { get; set; }
        public override int MaximumHealth => StateTextures?.Count ?? 0;
        private SpriteComponent sprite = null;

        protected override void OnCreate()
        {
            // Caches the first active sprite; without one, refreshes do nothing.
            sprite = GameObject.AllActiveComponents.OfType<SpriteComponent>().FirstOrDefault();
            base.OnCreate();
        }
        
        protected override void RefreshItem()
        {
            // Health outside 1..Count, such as zero after destruction, leaves the texture
            // unchanged.
            if (sprite != null && CurrentHealth > 0 && CurrentHealth <= StateTextures.Count)
            {
                sprite.TextureName = StateTextures[CurrentHealth - 1];
            }
        }
    }
}
