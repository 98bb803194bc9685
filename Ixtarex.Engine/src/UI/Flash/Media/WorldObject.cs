/*
 * WorldObject is a display-list leaf that draws a single GameObject through a NativeWorldObject
 * registered with FlashEngine. Assigning the GameObject marks it as not saved and hands its native
 * pointer to the native object. Dispose destroys the object, so the WorldObject owns whatever it
 * was last given. Drawing is skipped while there is no live object or while the world is loading.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Util;
using IxtarexFastAccessAttribute = Ixtarex.Aspects.FastAccessAttribute;
using FastTokenKey = Ixtarex.Aspects.FastTokenKey;
using FastAccessException = Ixtarex.Aspects.FastAccessException;
using IFastAccess = Ixtarex.Aspects.IFastAccess;

namespace Ixtarex.Engine.UI.Flash.Media
{
    public class WorldObject : DisplayObject
    {
        #region Attributes

        private GameObject gameObject;
        private NativeWorldObject nativeWorldObject = new NativeWorldObject();

        #endregion

        #region Properties

        /// <summary>
        /// The setter goes through SetObject. Replacing the object does not destroy the previous
        /// one. The setter needs the native object, so it must not run after Dispose.
        /// </summary>
        public GameObject GameObject {
            get {
                return gameObject;
            }
            set {
                SetObject(value);
            }
        }

        /// <summary>
        /// Returns 1 after Dispose, and setting it then has no effect.
        /// </summary>
        public float UniformScale {
            get {
                if (nativeWorldObject == null) {
                    return 1.0f;
                }
                return nativeWorldObject.Scale;
            }
            set {
                if (nativeWorldObject != null) {
                    nativeWorldObject.Scale = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// The field initializer has already created the native object, so the GameObject can be
        /// assigned before that object is registered.
        /// </summary>
        public WorldObject(GameObject gameObject = null)
        {
            this.GameObject = gameObject;

            FlashEngine.Instance.RegisterNativeObject(nativeWorldObject, this);
        }

        #region Internal functions

        /// <summary>
        /// A null object passes IntPtr.Zero, which detaches the native side from any object.
        /// </summary>
        private void SetObject(GameObject gameObject) {
            this.gameObject = gameObject;
            if (gameObject != null) {
                // Objects attached to WorldObject should not be saved
                gameObject.SetFlag(GameObject.FlagsType.CanSave, false);
                nativeWorldObject.SetObject(((INativeReference)gameObject).Self);
            } else {
                nativeWorldObject.SetObject(IntPtr.Zero);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Nothing is drawn while the world's PlayMode is Loading. With a callback list, the native
        /// render is deferred to a later pass; without one, it renders at once with the current
        /// matrix.
        /// </summary>
        internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams) {
            if (gameObject == null || gameObject.IsDisposed()) {
                return;
            }

            if (GameApplication.Instance.World.PlayMode == PlayMode.Loading) {
                return;
            }

            if (displayParams.displayCallbackList != null) {
                base.DoDisplay(renderHandler, displayParams);
                if (nativeWorldObject != null) {
                    displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
                }
            } else if (nativeWorldObject != null) {
                RenderNativeData renderNativeData = new RenderNativeData() { matrix = displayParams.matrix };
                nativeWorldObject.Render(renderHandler, renderNativeData);
            }
        }

        #endregion

        /// <summary>
        /// Reports an all-zero rectangle, so the object adds no area to local bounds.
        /// </summary>
        public override Rectangle UpdateLocalBounds()
        {
            return new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        /// Destroys the attached GameObject and leaves native disposal to FlashEngine's deferred
        /// path. The properties then return their defaults.
        /// </summary>
        public override void Dispose() {
            base.Dispose();

            if (gameObject != null) {
                gameObject.Destroy();
                gameObject = null;
            }

            if (nativeWorldObject != null) {
                FlashEngine.Instance.DisposeNativeObjectDeferred(nativeWorldObject);
                nativeWorldObject = null;
            }
        }
    }
}
