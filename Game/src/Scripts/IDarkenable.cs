/*
 * Tile darkening contract: darken, reset, set a fade color, and report activity and light-up
 * state.
 */
using Game.BoardEffects;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public interface IDarkenable
    {
        bool Active { get; }
        TileLightUp TileLightUp { get; }
        void DarkenTile();
        void ResetDarkening();
        void SetTileFadeColor(Color fadeTo);
    }
}
