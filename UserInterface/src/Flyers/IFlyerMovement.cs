/*
 * Maps a float progress value to a 3D position.
 */
using Ixtarex.Engine;

namespace UserInterface.Flyers
{
    public interface IFlyerMovement
    {
        Vector3 GetPosition(float progress);
    }
}
