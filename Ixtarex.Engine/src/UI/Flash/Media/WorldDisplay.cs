/*
 * WorldDisplay is a display-list container that shows a game world through a NativeWorldDisplay
 * registered with FlashEngine. When added to the stage, it creates an unsaved root GameObject
 * under a given parent or under the stage world's root, then hands that object to the native side.
 * Camera and clear settings pass straight through to the native object and fall back to fixed
 * defaults after Dispose has cleared it. Advance forwards elapsed milliseconds, and DoDisplay
 * either renders at once or queues a callback for a later pass.
 */
using System;
using Ixtarex.Engine.Collections;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Util;
using IxtarexFastAccessAttribute = Ixtarex.Aspects.FastAccessAttribute;
using FastTokenKey = Ixtarex.Aspects.FastTokenKey;
using FastAccessException = Ixtarex.Aspects.FastAccessException;
using IFastAccess = Ixtarex.Aspects.IFastAccess;

namespace Ixtarex.Engine.UI.Flash.Media
{
    public class WorldDisplay : DisplayObjectContainer
    {
        /// <summary>
        /// Bit flags: DepthStencil is Depth plus Stencil (2 + 4), and All combines all three.
        /// ClearOption casts them numerically to NativeWorldDisplay.ClearOptions, so the values
        /// must match that enum.
        /// </summary>
        public enum ClearOptions
        {
            None = 0,
            Color = 1,
            Depth = 2,
            Stencil = 4,
            DepthStencil = 6,
            All = 7
        }

        #region Attributes

        /// <summary>
        /// The parent under which the root object is created. If it is still null when the display
        /// joins the stage, the stage world's root is used instead.
        /// </summary>
        private GameObject rootParent;
        private GameObject rootObject;
        private NativeWorldDisplay nativeWorldDisplay = new NativeWorldDisplay();

        #endregion

        #region Properties

        /// <summary>
        /// Returns None once the native object has been disposed, and setting it then does nothing.
        /// </summary>
        public ClearOptions ClearOption {
            get {
                if (nativeWorldDisplay == null) {
                    return ClearOptions.None;
                }
                return (ClearOptions)nativeWorldDisplay.ClearOption;
            }
            set {
                if (nativeWorldDisplay != null ) {
                    nativeWorldDisplay.ClearOption = (NativeWorldDisplay.ClearOptions)value;
                }
            }
        }
        
        public bool Ortho {
            get {
                if (nativeWorldDisplay == null) {
                    return false;
                }
                return nativeWorldDisplay.Ortho;
            }
            set {
                if (nativeWorldDisplay != null ) {
                    nativeWorldDisplay.Ortho = value;
                }
            }
        }

        public float NearPlane {
            get {
                if (nativeWorldDisplay == null) {
                    return 0.1f;
                }
                return nativeWorldDisplay.NearPlane; 
            }
            set {
                if (nativeWorldDisplay != null ) {
                    nativeWorldDisplay.NearPlane = value; 
                }
            }
        }

        public float FarPlane {
            get {
                if (nativeWorldDisplay == null) {
                    return 20000f;
                }
                return nativeWorldDisplay.FarPlane; 
            }
            set {
                if (nativeWorldDisplay != null) {
                    nativeWorldDisplay.FarPlane = value; 
                }
            }
        }

        public float CameraPosY {
            get {
                if (nativeWorldDisplay == null) {
                    return 0.0f;
                }
                return nativeWorldDisplay.CameraPosY;
            } set {
                if (nativeWorldDisplay != null) {
                    nativeWorldDisplay.CameraPosY = value; 
                }
            }
        }
        
        public GameObject RootObject {
            get {
                return rootObject;
            }
        }

        #endregion

        /// <summary>
        /// Subscribes to AddedToStage so that the root object is only created once the display
        /// joins a stage.
        /// </summary>
        public WorldDisplay(GameObject rootParent = null)
        {
            this.rootParent = rootParent;

            AddedToStage += AddedToStageHandler;
            FlashEngine.Instance.RegisterNativeObject(nativeWorldDisplay, this);
            NeedsAdvance = true;
        }

        /// <summary>
        /// Passes the address of a local Vector2 for the native call to fill. After Dispose, the
        /// null-conditional call yields null. The == true check turns that, or a failed lookup,
        /// into a null return.
        /// </summary>
        public unsafe Vector2? WorldToScreen (Vector3 worldPosition, Vector2 screenSize) {
            Vector2 result = Vector2.Zero;
            if (nativeWorldDisplay?.TryGetWorldToScreen(worldPosition, screenSize, (IntPtr)(&result)) == true) {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Creates the root only once. A non-null parent replaces the stored rootParent. If both
        /// are null, the AddGameObject call throws NullReferenceException.
        /// </summary>
        internal void EnsureRootObject(GameObject parent) {
            if (rootObject == null) {
                if (parent != null) {
                    rootParent = parent;
                }
                rootObject = rootParent.AddGameObject();
                // We don't save the root object
                rootObject.SetFlag(GameObject.FlagsType.CanSave, false);
                nativeWorldDisplay.SetRoot(((INativeReference)rootObject).Self);
            }
        }

        void AddedToStageHandler(object sender, EventArgs e) {
            EnsureRootObject(rootParent ?? Stage.World.Root);
        }

        /// <summary>
        /// The uint cast truncates the total milliseconds, so 16.7 ms is sent as 16.
        /// </summary>
        public override void Advance(ref TimeSpan dt) {
            nativeWorldDisplay?.Advance((uint)dt.TotalMilliseconds);
        }

        #region Rendering

        /// <summary>
        /// A destroyed root skips drawing, but a root that was never created does not.
        /// </summary>
        internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams) {
            if (rootObject?.Destroyed == true) {
                return;
            }

            // With a callback list, the base class draws the children and the native world render
            // is queued for later. Without one, it renders at once with the current matrix.
            // Nothing native is drawn while the container has no children.
            if (displayParams.displayCallbackList != null) {
                base.DoDisplay(renderHandler, displayParams);
                if (nativeWorldDisplay != null && NumChildren > 0) {
                    displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
                }
            } else if (nativeWorldDisplay != null && NumChildren > 0) {
                RenderNativeData renderNativeData = new RenderNativeData() { matrix = displayParams.matrix };
                nativeWorldDisplay.Render(renderHandler, renderNativeData);
            }
        }

        #endregion

        /// <summary>
        /// Unhooks the stage handler and destroys the owned root object, then leaves native
        /// disposal to FlashEngine's deferred path. Setting the field to null makes the properties
        /// return their defaults.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            AddedToStage -= AddedToStageHandler;
            if (rootObject != null) {
                rootObject.Destroy();
                rootObject = null;
            }

            if (nativeWorldDisplay != null) {
                FlashEngine.Instance.DisposeNativeObjectDeferred(nativeWorldDisplay);
                nativeWorldDisplay = null;
            }
        }
    }
}
