/*
 * Tracks one map region tied to a POI, and whether it is locked or unlocked. A region built from
 * UnlockedSettings starts unlocked and has nothing to clear. A locked region keeps two grayout
 * objects, a cutout loader and sizes from LockedSettings. Unlock moves the grayout objects to the
 * revealing render layers, loads the cutout object and starts a coroutine on the parent that
 * scales it over UnlockDuration, and FinishUnlock then destroys all three objects. UnlockInstantly
 * goes straight to FinishUnlock, and the unlocked flag makes that cleanup run only once.
 */
using System;
using System.Collections;
using Ixtarex.Engine;
using static Ixtarex.Engine.World;

namespace Game.Components.CampaignMap.Locations
{
    public class Region
    {
        public const string kGrayoutMaterialName = "GrayoutMark.bdae";
        public const string kGrayoutIncrementTechniqueName = "Increment";
        public const string kGrayoutDecrementTechniqueName = "Decrement";

        public const string kCutoutMeshFileName = "3d/Maps/Gray_meshes/gray_sphere.bdae";

        /// <summary>
        /// Gives the engine's render layer values short constant names. Inside Region this nested
        /// name hides World.RenderLayer, so the values must be written with global::.
        /// </summary>
        public static class RenderLayer
        {
            public const global::Ixtarex.Engine.World.RenderLayer kRevealingIncrement =
                global::Ixtarex.Engine.World.RenderLayer.RevealingIncrement;

            public const global::Ixtarex.Engine.World.RenderLayer kRevealingDecrement =
                global::Ixtarex.Engine.World.RenderLayer.RevealingDecrement;

            public const global::Ixtarex.Engine.World.RenderLayer kCutoutIncrement =
                global::Ixtarex.Engine.World.RenderLayer.CutoutIncrement;

            public const global::Ixtarex.Engine.World.RenderLayer kCutoutDecrement =
                global::Ixtarex.Engine.World.RenderLayer.CutoutDecrement;

            public const global::Ixtarex.Engine.World.RenderLayer kIncrement = global::Ixtarex.Engine.World.RenderLayer.Increment;
            public const global::Ixtarex.Engine.World.RenderLayer kDecrement = global::Ixtarex.Engine.World.RenderLayer.Decrement;
        }

        public Poi Poi { get; }

        private readonly GameObject parent;
        private readonly Time unlockDuration;
        private readonly Func<GameObject> cutoutObjectLoader;
        private readonly float cutoutStartSize;
        private readonly float cutoutEndSize;

        private bool unlocked;
        private GameObject grayoutIncrementObject;
        private GameObject grayoutDecrementObject;
        private GameObject cutoutObject;


        public static string GetPathOf(string poiName)
        {
            // Example: poiName "X" gives "3d/Maps/Gray_meshes/gray_X.bdae".
            return $@"3d/Maps/Gray_meshes/gray_{poiName}.bdae";
        }

        /// <summary>
        /// Chains to the private constructor to set Poi and then marks the region unlocked, so the
        /// fields used only for locking keep their defaults.
        /// </summary>
        public Region(UnlockedSettings unlockedSettings) : this((Settings)unlockedSettings)
        {
            unlocked = true;
        }

        public Region(LockedSettings lockedSettings) : this((Settings)lockedSettings)
        {
            parent = lockedSettings.Parent;
            unlockDuration = lockedSettings.UnlockDuration;
            cutoutObjectLoader = lockedSettings.CutoutObjectLoader;
            cutoutStartSize = lockedSettings.CutoutStartSize;
            cutoutEndSize = lockedSettings.CutoutEndSize;

            unlocked = false;
            grayoutIncrementObject = lockedSettings.GrayoutIncrementObject;
            grayoutDecrementObject = lockedSettings.GrayoutDecrementObject;
        }

        /// <summary>
        /// Private, so a region can only be built through one of the two typed constructors.
        /// </summary>
        private Region(Settings settings)
        {
            Poi = settings.Poi;
        }


        public override string ToString()
        {
            return Poi.POIData.POI + " : " + UnlockedToString();
        }

        private string UnlockedToString()
        {
            return unlocked ? "unlocked" : "locked";
        }

        public void Unlock()
        {
            if (!unlocked)
            {
                // RenderLayers takes a string, and interpolating the enum value writes its name.
                grayoutIncrementObject.RenderLayers = $"{RenderLayer.kRevealingIncrement}";
                grayoutDecrementObject.RenderLayers = $"{RenderLayer.kRevealingDecrement}";

                cutoutObject = cutoutObjectLoader();

                // Needs parent, which only LockedSettings provides.
                parent.AddComponent<Scripts.Coroutine>(AnimateUnlock());
            }
        }

        public void UnlockInstantly()
        {
            FinishUnlock();
        }

        private IEnumerator AnimateUnlock()
        {
            var elapsedTime = Time.Zero;

            // Checks unlocked on every frame, so calling UnlockInstantly during the animation ends
            // the loop, and the later FinishUnlock call does nothing.
            while (!unlocked && elapsedTime < unlockDuration)
            {
                // elapsedTime / unlockDuration goes from 0 toward 1; with the defaults of 2
                // seconds, 1 and 200, the scale starts at 1 and grows toward 200.
                float ratio = GameMath.SmoothStep(elapsedTime / unlockDuration);
                float size = GameMath.LerpClamped(cutoutStartSize, cutoutEndSize, ratio);
                cutoutObject.LocalScale = Vector3.One * size;

                // Time is advanced after the scale is set, so the last frame can stop short of
                // cutoutEndSize before the object is destroyed.
                elapsedTime += parent.World.DeltaTime;

                yield return null;
            }

            FinishUnlock();
        }

        private void FinishUnlock()
        {
            // Keeps the cleanup from running twice; for a region built unlocked it does nothing.
            if (!unlocked)
            {
                unlocked = true;

                grayoutIncrementObject.Destroy();
                grayoutDecrementObject.Destroy();
                // cutoutObject is null when UnlockInstantly runs without a prior Unlock, hence the
                // null-conditional call.
                cutoutObject?.Destroy();

                grayoutIncrementObject = null;
                grayoutDecrementObject = null;
                cutoutObject = null;
            }
        }

        public abstract class Settings
        {
            public Poi Poi { get; set; }
        }

        public class UnlockedSettings : Settings
        {
        }

        public class LockedSettings : Settings
        {
            public GameObject Parent { get; set; }

            public GameObject GrayoutIncrementObject { get; set; }
            public GameObject GrayoutDecrementObject { get; set; }

            public Func<GameObject> CutoutObjectLoader { get; set; }

            /// <summary>
            /// Defaults when the caller sets nothing: the cutout grows over two seconds from scale
            /// 1 to scale 200.
            /// </summary>
            public Time UnlockDuration { get; set; } = Time.FromSeconds(2.0f);
            public float CutoutStartSize { get; set; } = 1f;
            public float CutoutEndSize { get; set; } = 200f;
        }
    }
}
