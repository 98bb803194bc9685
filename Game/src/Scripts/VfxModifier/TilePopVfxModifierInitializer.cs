/*
 * At start, hooks the actions of the listed VFX modifier components onto a tile's pop VFX modifier
 * delegate, and does nothing when no tile is set.
 */
using Ixtarex.Engine;
using System;
using System.Collections.Generic;

namespace Game.Scripts.VfxModifier
{
    public class TilePopVfxModifierInitializer : Component
    {
        public Tile Tile { get; set; }
        public List<Component> VfxModifiers { get; set; }

        public override void OnStart() => TryInitTilePopVfxModifier();

        void TryInitTilePopVfxModifier()
        {
            if (Validate())
            {
                InitTilePopVfxModifier();
            }
        }

        bool Validate()
        {
            if (Tile == null)
            {
                return false;
            }

            return true;
        }

        void InitTilePopVfxModifier()
        {
            // A null list is skipped. Components that do not implement IVfxModifier are ignored,
            // and the rest are added in list order.
            VfxModifiers?.ForEach(AddPopVfxModifierToTile);
        }

        void AddPopVfxModifierToTile(Component component)
        {
            if (component is IVfxModifier vfxModifier)
            {
                AddPopVfxModifierToTile(vfxModifier.Action);
            }
        }

        void AddPopVfxModifierToTile(Action<GameObject> vfxModifier)
        {
            // Hooking happens only once, in OnStart, so modifiers added to the list later are not
            // attached.
            Tile.PopVfxModifier += vfxModifier;
        }
    }
}
