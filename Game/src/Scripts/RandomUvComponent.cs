/*
 * On activation, draws a random index over UvOffsets and applies that offset to the material's
 * TexOffset and _TexOffset properties. Setting OffsetIndex ignores values outside 0..Count-1, so
 * an invalid index keeps the previous offset.
 */
using Game.Components;

namespace Game.Scripts
{
    using System.Collections.Generic;
    using Ixtarex.Engine;
    using Game.Utils;

    [Component("Scripts/Random UV")]
    internal class RandomUvComponent : Component
    {
        private int _offsetIndex;

        public int OffsetIndex
        {
            get => _offsetIndex;
            set
            {
                if (value >= 0 && value < UvOffsets.Count)
                {
                    _offsetIndex = value;
                    Material.SetPropertyValue("TexOffset", UvOffsets[_offsetIndex]);
                    Material.SetPropertyValue("_TexOffset", UvOffsets[_offsetIndex]);
                }
            }
        }

        public List<Vector2> UvOffsets { get; set; }

        public MaterialComponent Material { get; set; }

        public override void OnActivate()
        {
            // UvOffsets is read without a null check, so it must be assigned before activation
            // whenever Material is set.
            if (Material != null && UvOffsets.Count > 0)
            {
                OffsetIndex = Random.Range(UvOffsets.Count, RandomType.Default);
            }
        }
    }
}
