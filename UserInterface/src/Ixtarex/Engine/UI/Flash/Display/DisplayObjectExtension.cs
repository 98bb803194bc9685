/*
 * Extension methods that convert between a display object's local 2D coordinates and 3D world
 * positions, going through screen space, the stage's main camera and the screen render target
 * size. Two further methods return tasks that complete when an object joins or leaves the stage.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Game.Utils;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public static class DisplayObjectExtension
    {
        public static Vector3 LocalToWorld(this DisplayObject obj, Vector2 localPos, float z = 0)
        {
            var screenPos = obj.LocalToGlobal(localPos);
            var stage = obj.Stage;
            var camera = stage == null ? null : stage.World.MainCamera;
            // Without a stage or camera, the screen position is returned with Z set to 0.
            if (camera == null)
            {
                return new Vector3(screenPos, 0);
            }

            var ray = camera.ScreenToWorld(screenPos, new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height));
            // InvLerp finds the fraction along the ray at which depth equals z. For example, with
            // a start Z of 0, an end Z of 100 and z of 25, it returns the point a quarter of the
            // way along.
            return GameMath.Lerp(ray.Start, ray.End, ray.Start.Z.InvLerp(ray.End.Z, z));
        }

        public static Vector2 WorldToLocal(this DisplayObject obj, Vector3 worldPos)
        {
            // Unlike LocalToWorld, this reads Stage directly, so obj must be on the stage. Without
            // a camera, worldPos is used as a screen position.
            var screenPos = obj.Stage.World.MainCamera?.WorldToScreen(worldPos, new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height)) ?? new Vector2(worldPos);
            var localPos = obj.GlobalToLocal(screenPos);
            return localPos;
        }

        public static void SetPositionFromWorldPos(this DisplayObject obj, Vector3 worldPos)
        {
            // Converts into the parent's space because X and Y are parent coordinates, so obj
            // needs a parent.
            var pos = WorldToLocal(obj.Parent, worldPos);
            obj.X = pos.X;
            obj.Y = pos.Y;
        }

        public static async Task WhenAddedToStage(this DisplayObject displayObject)
        {
            // Completes at once if the object is already on the stage; otherwise it waits for the
            // first AddedToStage, after which FirstAsync unsubscribes.
            if (displayObject.Stage == null)
            {
                var observable = Observable.FromEventPattern(h => displayObject.AddedToStage += h, h => displayObject.AddedToStage -= h);
                await observable.FirstAsync().ToTask();
            }
        }

        public static async Task WhenRemovedFromStage(this DisplayObject displayObject)
        {
            // Completes at once when the object is off the stage; otherwise it waits for the first
            // RemovedFromStage.
            if (displayObject.Stage != null)
            {
                var observable = Observable.FromEventPattern(h => displayObject.RemovedFromStage += h, h => displayObject.RemovedFromStage -= h);
                await observable.FirstAsync().ToTask();
            }
        }
    }
}
