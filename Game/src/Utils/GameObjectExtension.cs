/*
 * Extension helpers for GameObject cover several areas: rendering-layer ordering by depth,
 * enumerating materials and active meshes for fade-to-color, stencil and rim-light changes,
 * coroutines that move or rotate objects over time, and component lookups. The coroutines advance
 * one frame per yield return null and read either the object's World clock or GameApplication's
 * DeltaTime. FlashEffect ties several helpers together. It enables fade-to-color on active meshes,
 * optionally swaps the rim texture, drives the shader colour over time, and then restores the rim
 * texture and turns the fade off.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation.Easing;
using Game.Components;
using Game.Scripts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Ixtarex.Util.MoreLinq;

namespace Game.Utils
{
    public static class GameObjectExtension
    {
        /// <summary>
        /// Name of the material property that holds the rim-light texture.
        /// </summary>
        private const string rimlightTextureParameterName = "RimTex";

        public static void SetRenderingLayer(this GameObject obj, int baseLayer = 0)
        {
            foreach (var meshComponent in obj.AllComponents.OfType<MeshComponent>())
            {
                // The layer is baseLayer minus Z scaled by 10 and truncated toward zero, so
                // greater Z draws on a lower layer. For example, Z=1.5 with base 0 gives -15. The
                // tiny epsilon lifts products that land just under an integer through float error.
                meshComponent.RenderingLayer = baseLayer - (int)(meshComponent.GameObject.WorldPosition.Z * 10f + (float)1E-06);
            }
        }

        public static IEnumerable<MaterialComponent> EnumerateMaterialComponents(this GameObject gameObject, bool enumerateChildren = false)
        {
            // Only materials under a child named Materials are found. Objects without that child
            // contribute nothing at this level.
            var materialsObj = gameObject.GetChildByName("Materials", false);
            if (materialsObj != null)
            {
                foreach (var materialObj in materialsObj.GetComponents<MaterialComponent>())
                {
                    yield return materialObj;
                }
            }
            // Recursion here visits every child, enabled or not. EnumerateActiveMeshComponents
            // differs because it skips disabled children.
            if (enumerateChildren)
            {
                foreach (var child in gameObject.Children)
                {
                    foreach (var materialObj in EnumerateMaterialComponents(child, true))
                    {
                        yield return materialObj;
                    }
                }
            }
        }

        /// <summary>
        /// Only meshes reached through enabled children are toggled. The colour itself is set on
        /// materials of the whole subtree.
        /// </summary>
        public static void SetFadeToColorEnabled(this GameObject gameObject, bool enabled)
        {
            foreach (var meshComponent in gameObject.EnumerateActiveMeshComponents())
            {
                meshComponent.SetFadeToColorEnabled(enabled);
            }
        }

        public static void SetFadeToColorShaderParam(this GameObject gameObject, Ixtarex.Engine.Color color)
        {
            foreach (var material in gameObject.EnumerateMaterialComponents(true))
            {
                material.SetFadeToColorShaderParam(color);
            }
        }

        public static void UseStencilTest(this GameObject gameObject, uint stencilValue = 1)
        {
            // Only this object's own Materials child is affected; children are not visited.
            foreach (var material in gameObject.EnumerateMaterialComponents())
            {
                var stencilMode = material.Stencil;
                stencilMode.Enabled = true;
                stencilMode.Value = stencilValue;
                stencilMode.TestFunction = CompareFunction.Equal;
                // The modified stencil settings are assigned back through the property so the
                // material receives them.
                material.Stencil = stencilMode;
            }
        }

        //change RimLight texture for all mats that contain a RimTex param
        public static void ChangeRimLightTexture(this GameObject gameObject, string rimLightTexture)
        {
            // A null fromTexture disables the filter, so every material with a RimTex property is
            // changed.
            ChangeRimLightTexture(gameObject, null, rimLightTexture);
        }

        public static void ChangeRimLightTexture(this GameObject gameObject, string fromTexture, string toTexture)
        {
            var enumerateMaterials = gameObject.EnumerateMaterialComponents().Where(m => m.HasProperty(rimlightTextureParameterName));
            if (!string.IsNullOrEmpty(fromTexture))
            {
                // The filter compares the texture currently set. The query is lazy and is
                // evaluated only by the loop below.
                enumerateMaterials = enumerateMaterials.Where(m => (string)m.GetPropertyValue(rimlightTextureParameterName) == fromTexture);
            }

            foreach (var material in enumerateMaterials)
            {
                // Forcefully apply texture override to MaterialComponents
                material.SetPropertyValue(rimlightTextureParameterName, toTexture);
            }
        }

        //to compensate the gameobject's scale made by a perspective camera, we need to compensate its world position (because of a custom projection matrix that neutralize the perspective grow/shrink of the width and height)
        public static void CompensatePerspectiveProjection(this GameObject gameObject)
        {
            // Orthographic cameras and worlds without a main camera need no compensation.
            if (gameObject.World.MainCamera == null || gameObject.World.MainCamera.IsOrthogonal) return;
            // The scale is the frustum height at the object's depth divided by 133.4. At the depth
            // where that height is exactly 133.4, the scale is 1.
            var scale = (gameObject.World.MainCamera.GameObject.WorldPosition.Z - gameObject.WorldPosition.Z) * GameMath.Tan((gameObject.World.MainCamera.FOV * 0.5f)) * 2f / 133.4f;
            gameObject.LocalScale = new Vector3(scale, scale, scale);
            // The X and Y offsets from the camera are multiplied by the scale, while Z stays
            // unchanged. For example, an X offset of 10 at scale 2 becomes 20.
            gameObject.WorldPosition = new Vector3(gameObject.WorldPosition.X + (gameObject.WorldPosition.X - gameObject.World.MainCamera.GameObject.WorldPosition.X) * (scale - 1),
                gameObject.WorldPosition.Y + (gameObject.WorldPosition.Y - gameObject.World.MainCamera.GameObject.WorldPosition.Y) * (scale - 1),
                gameObject.WorldPosition.Z);

        }

        public static IEnumerable<MeshComponent> EnumerateActiveMeshComponents(this GameObject gameObject)
        {
            {
                var meshComponent = gameObject.GetComponent<MeshComponent>();
                // The root's own mesh is yielded unless it is editor-only. The root's Enabled flag
                // is not checked; only children are filtered.
                if (meshComponent != null && !meshComponent.IsEditorOnly())
                {
                    yield return meshComponent;
                }
            }

            foreach (var child in gameObject.Children.Where(ch => ch.Enabled))
            {
                foreach (var meshComponent in EnumerateActiveMeshComponents(child))
                {
                    yield return meshComponent;
                }
            }
        }

        public static void MakeItClickable(this GameObject gameObject)
        {
            // Objects carrying DontMakeItClickable mark subtrees whose meshes must not get a
            // collider.
            var ignoreList = gameObject.AllComponents.OfType<DontMakeItClickable>().Select(ignore => ignore.GameObject).Distinct().ToList();

            // A collider is added when no ignored object is among the mesh's Parents and the
            // object has no LegacyMeshColliderComponent, or only an editor-only one. A null result
            // compares as not false. Added colliders are marked CanSave = false.
            EnumerateActiveMeshComponents(gameObject)
                .Where(meshComponent => ignoreList.None(ignore => meshComponent.Parents.Contains(ignore)) && meshComponent.GameObject.GetComponent<LegacyMeshColliderComponent>()?.IsEditorOnly() != false)
                .ForEach(meshComponent => meshComponent.GameObject.AddComponent<LegacyMeshColliderComponent>().CanSave = false);
        }

        /// <summary>
        /// Coroutine that moves this GameObject from its initial WorldPosition to targetPosition in <paramref name="duration"/>, counting <paramref name="elapsedTime"/> as already passed.
        /// <param name="obj">GameObject to move.</param>
        /// <param name="targetPosition">Desired end position in World Space.</param>
        /// <param name="duration">Duration of the transition in seconds.</param>
        /// <param name="elapsedTime">Time value counted as already elapsed of the transition.</param>
        /// <param name="interpolate">Time function to use. (Linear by default)</param>
        /// <param name="OnComplete">Called when transition is complete.</param>
        /// </summary>
        internal static IEnumerator MoveTowards(this GameObject obj, Vector3 targetPosition, Time duration,
            Time elapsedTime = new Time(), Func<double, double, double, double, double> interpolate = null,
            Action OnComplete = null)
        {
            if (interpolate == null)
            {
                // Linear easing is the default when no easing is given.
                interpolate = Linear.EaseNone;
            }

            // elapsedTime shifts the clock forward. With a 2s duration and 0.5s elapsed, the loop
            // ends after 1.5s of real time. If elapsedTime is at least the duration, the object
            // snaps straight to the target.
            var startTime = obj.World.TotalTime;
            var endTime = startTime + duration;

            var startPosition = obj.WorldPosition;
            
            while (obj.World.TotalTime + elapsedTime < endTime)
            {
                // Progress is t = now + elapsedTime - start, passed as (t, 0, 1, duration). Linear
                // easing gives t/duration, so t=1s of 2s places the object halfway from the
                // captured start.
                var newPosition = GameMath.Lerp(startPosition, targetPosition, (float) interpolate(
                    ((obj.World.TotalTime + elapsedTime) - startTime).Seconds, 0, 1, duration.Seconds));
                obj.WorldPosition = newPosition;

                yield return null;
            }

            // The final frame may stop short, so the exact target is set once the time runs out.
            obj.WorldPosition = targetPosition;

            OnComplete?.Invoke();
        }

        internal static IEnumerator MoveTowardsGameObject(this GameObject obj, GameObject target, Time duration,
            Time elapsedTime = new Time(), Func<double, double, double, double, double> interpolate = null,
            Action OnComplete = null)
        {
            if (interpolate == null)
            {
                interpolate = Linear.EaseNone;
            }

            var startTime = obj.World.TotalTime;
            var endTime = startTime + duration;

            var startPosition = obj.WorldPosition;

            // The target is re-read each frame, so the path follows a moving target. Movement also
            // stops early once the squared distance falls to 0.1 or below.
            while (obj.World.TotalTime + elapsedTime < endTime && Vector3.DistanceSq(obj.WorldPosition, target.WorldPosition) > 0.1f)
            {
                var newPosition = GameMath.Lerp(startPosition, target.WorldPosition, (float)interpolate(
                    ((obj.World.TotalTime + elapsedTime) - startTime).Seconds, 0, 1, duration.Seconds));
                obj.WorldPosition = newPosition;

                yield return null;
            }

            // The object snaps onto the target's current position whether time ran out or it got
            // close enough.
            obj.WorldPosition = target.WorldPosition;

            OnComplete?.Invoke();
        }

        public static System.Collections.IEnumerator MoveOnPath(this SvgComponent svg, GameObject vfxObject, bool RotationEnabled = true, float MovementSpeed = 50, float RotationSpeed = 15, System.Action onBeforeLastPoint = null, System.Action onComplete = null)
        {
            // Movement works in local space along the SVG path points. It begins at the first
            // point, so the list must hold at least one point.
            vfxObject.LocalPosition = new Vector3(svg.pathPoints[0], 0f);
            for (int i = 0; i < svg.pathPoints.Count - 1; i++)
            {
                var start = svg.pathPoints[i];
                var end = svg.pathPoints[i + 1];
                // onBeforeLastPoint fires before the final segment starts. With a single point,
                // the loop never runs and only onComplete is called.
                if (i == svg.pathPoints.Count - 2)
                {
                    onBeforeLastPoint?.Invoke();
                }
                // Each frame moves at most MovementSpeed times the frame's seconds toward the
                // segment end. The loop exits within squared distance 0.1 and moves on to the next
                // segment.
                while (vfxObject.LocalPosition.DistanceSq(new Vector3(end,0)) > 0.1f)
                {
                    vfxObject.LocalPosition = GameMathExtension.MoveTowards(vfxObject.LocalPosition, new Vector3(end, 0), MovementSpeed * vfxObject.World.DeltaTime.Seconds);
                    if (RotationEnabled)
                    {
                        Vector3 dir = (new Vector3(end, 0) - new Vector3(start, 0)).GetNormalized();
                        // The object turns toward the segment's direction, blending by
                        // RotationSpeed times the frame's seconds. It does not snap.
                        vfxObject.WorldRotation = Quaternion.Slerp(vfxObject.WorldRotation, Quaternion.LookRotation(vfxObject.Front, dir),
                            RotationSpeed * vfxObject.World.DeltaTime.Seconds);
                    }
                    yield return null;
                }
            }

            onComplete?.Invoke();
        }

        internal static IEnumerator AngularRotationZ(this GameObject obj, float startZRotation, float targetZRotation, Time duration, bool clockwise = true, Action OnComplete = null)
        {
            // Time is accumulated from GameApplication's world DeltaTime, not from obj.World. Both
            // angles are normalized to positive values first.
            var elapsedTime = Time.Zero;
            startZRotation = startZRotation.ToPositiveAngle();
            targetZRotation = targetZRotation.ToPositiveAngle();

            while (elapsedTime < duration)
            {
                // step is the fraction of the duration already elapsed. clockwise chooses between
                // LerpAngle and InverseLerpAngle.
                var step = elapsedTime.Milliseconds / duration.Milliseconds;
                var currentAngle = 0f;
                if (clockwise)
                {
                    currentAngle = GameMathExtension.LerpAngle(startZRotation, targetZRotation, step);
                }
                else
                {
                    currentAngle = GameMathExtension.InverseLerpAngle(startZRotation, targetZRotation, step);
                }
                
                // Only the Z component of the current yaw-pitch-roll is replaced; the other two
                // are kept.
                obj.WorldRotation = obj.WorldRotation.YawPitchRoll.WithZ(currentAngle).FromEulerDegrees();
                elapsedTime += GameApplication.Instance.World.DeltaTime;
                yield return null;
            }

            // The rotation snaps to the exact target angle because the last frame's step stays
            // below 1.
            obj.WorldRotation = obj.WorldRotation.YawPitchRoll.WithZ(targetZRotation).FromEulerDegrees();

            OnComplete?.Invoke();
        }

        public static Quaternion WorldRotationFromYPR(this GameObject obj, float X = 0f, float Y = 0f, float Z = 0f, bool overrideX = false, bool overrideY = false, bool overrideZ = false)
        {
            // Each axis either replaces or adds to the current angle. For example, a current Y of
            // 30 with Y=10 gives 40, or 10 when overrideY is set. Y feeds yaw, X feeds pitch and Z
            // feeds roll.
            var yAngle = overrideY ? Y : obj.WorldRotation.YawPitchRoll.Y + Y;
            var xAngle = overrideX ? X : obj.WorldRotation.YawPitchRoll.X + X;
            var zAngle = overrideZ ? Z : obj.WorldRotation.YawPitchRoll.Z + Z;

            return Quaternion.FromYawPitchRoll(Angle.FromDegrees(yAngle), Angle.FromDegrees(xAngle), Angle.FromDegrees(zAngle));
        }

        public static System.Collections.IEnumerator MoveBezier(this GameObject go, GameObject end, Vector3 control, float maxTime, Func<float, float> func = null, Action onComplete = null)
        {
            if (func == null)
                func = (x) => x;
            float currentTime = 0f;
            var start = go.WorldPosition;
            while (currentTime < maxTime)
            {
                // Time advances before evaluation, so the first frame already moves. A maxTime of
                // zero or less skips the loop without moving the object.
                currentTime += GameApplication.Instance.World.DeltaTime.Seconds;
                float val = func.Invoke(GameMath.Clamp01(currentTime / maxTime));
                // Easing output is clamped so functions that overshoot cannot leave the curve's
                // end points.
                val = GameMath.Clamp01(val);
                // Two nested lerps evaluate a quadratic Bezier through the control point. The end
                // position is re-read every frame.
                Vector3 m1 = Vector3.Lerp(start, control, val);
                Vector3 m2 = Vector3.Lerp(control, end.WorldPosition, val);
                go.WorldPosition = Vector3.Lerp(m1, m2, val);
                yield return null;
            }
            onComplete?.Invoke();
        }

        public static bool IsNullOrDisposed(this GameObject go)
        {
            // The null check comes first, so IsDisposed is only called on an instance.
            return go == null || go.IsDisposed();
        }

        public static void FlashEffect(this GameObject go, Time colorFadeDuration, Time colorFadeOffset, Ixtarex.Engine.Color fromColor, Ixtarex.Engine.Color toColor, string rimTextureOverride = "", bool enableRimLight = false, Func<float, float> falloffFunc = null)
        {
            // The flash runs as a Coroutine component attached to the same object.
            go.AddComponent<Coroutine>(go.FlashEffectEnumerator(colorFadeDuration, colorFadeOffset, fromColor, toColor, rimTextureOverride, enableRimLight, falloffFunc));
        }

        private static IEnumerator FlashEffectEnumerator(this GameObject go, Time colorFadeDuration, Time colorFadeOffset, Ixtarex.Engine.Color fromColor, Ixtarex.Engine.Color toColor, string rimTextureOverride, bool enableRimLight, Func<float, float> falloffFunc)
        {
            // The timer starts at minus the offset, so the flash waits colorFadeOffset before
            // doing anything.
            Time timer = -colorFadeOffset;
            Func<float, float> defaultFunc = (falloffFunc == null) ? falloffFunc = x => x : falloffFunc;

            while (timer < Time.Zero)
            {
                yield return null;
                timer += GameApplication.Instance.World.DeltaTime;
            }
            go.SetFadeToColorEnabled(true);
            string originalRimLight = null;
            if (enableRimLight)
            {
                // The RimTex value of the first material that has one is kept for restoring after
                // the flash.
                originalRimLight = go.EnumerateMaterialComponents()
                .Where(m => m.HasProperty(rimlightTextureParameterName))
                .FirstOrDefault()
                ?.GetPropertyValue(rimlightTextureParameterName) as string;
                // The override goes to every rim material. The default override is an empty
                // string.
                go.ChangeRimLightTexture(rimTextureOverride);
            }
            // The colour at easing value 0 is applied and shown for one frame before the fade loop
            // begins.
            var val = defaultFunc.Invoke(0f);
            var fadeColor = Ixtarex.Engine.Color.Mix(fromColor, toColor, val);
            go.SetFadeToColorShaderParam(fadeColor);
            yield return null;
            // Leftover time from the delay loop carries over, so fade progress starts from that
            // surplus.
            while (timer.Seconds < colorFadeDuration.Seconds)
            {
                timer += GameApplication.Instance.World.DeltaTime;

                val = defaultFunc.Invoke(GameMath.Clamp01(timer.Seconds / colorFadeDuration.Seconds));
                fadeColor = Ixtarex.Engine.Color.Mix(fromColor, toColor, val);
                go.SetFadeToColorShaderParam(fadeColor);
                yield return null;
            }
            if (enableRimLight)
            {
                // Passes back the rim texture read before the flash; with no fromTexture given
                // it is applied to all rim materials.
                go.ChangeRimLightTexture(originalRimLight);
            }

            // The end colour uses the easing value at 1. Fade-to-color is then switched off on the
            // active meshes.
            val = defaultFunc.Invoke(1);
            fadeColor = Ixtarex.Engine.Color.Mix(fromColor, toColor, val);
            go.SetFadeToColorShaderParam(fadeColor);
            go.SetFadeToColorEnabled(false);
        }

        /// <summary>
        /// A component without a GameObject yields null.
        /// </summary>
        public static T GetComponentInChildren<T>(this Component component) where T : class => component.GameObject?.GetComponentInChildren<T>();

        public static T GetComponentInChildren<T>(this GameObject go) where T : class
        {
            // The object itself is checked first, then children depth-first in order, including
            // disabled ones. The first match wins.
            var component = go.GetComponent<T>();
            if (component == null)
            {
                foreach (var child in go.Children)
                {
                    component = child.GetComponentInChildren<T>();
                    if (component != null) break;
                }
            }

            return component;
        }

        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            return component;
        }

        public static Vector3 LocalToWorld(this GameObject space, Vector3 localPosition)
        {

            // LocalPosition is set temporarily to read the resulting WorldPosition, then restored.
            // The point is therefore read in the parent's frame, not in the frame of space itself.
            var old = space.LocalPosition;
            space.LocalPosition = localPosition;
            var world = space.WorldPosition;
            space.LocalPosition = old;
            return world;
        }


        public static bool HasComponent<T>(this GameObject gameObject) where T : Component => gameObject.AllComponents.OfType<T>().Any();
    }
}
