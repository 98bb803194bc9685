/*
 * Shared state that every collection controller state reads and writes. It holds tuning values,
 * the allowed Range, the current scalar Position and mouse input, and it provides state switching
 * and a displacement refresh.
 */
using Ixtarex.Engine;

namespace UserInterface
{
    public interface ICollectionControllerContext
    {
        float StretchLength { get; }
        float SnapSpeed { get; }
        bool SnapToPosition { get; }
        int DraggingMomentumWindow { get; }

        Vector2 DriftMultiplier { get; }
        Vector2 PixelMultiplier { get; }

        Range<float> Range { get; }

        /// <summary>
        /// The states shown set this and then call UpdateDisplacement, so the display follows every
        /// change.
        /// </summary>
        float Position { get; set; }

        Mouse Mouse { get; }

        void ChangeState(ICollectionControllerState newState);
        void UpdateDisplacement();
    }
}
