/*
 * Hosts a game object inside a 3D world display that is added to a render container, and parents
 * that object under the display's RootObject. It subscribes to its own stage events and to the
 * container's EnterFrame. On each frame outside pause mode it copies the display's absolute alpha
 * into a MaterialFade component when fading is on. Removal from the stage detaches both the
 * removal and frame handlers and disposes the display. Pause and Resume drive the embedded
 * animators that are collected the first time either method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using Game.Components;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace UserInterface
{
    public class BdaeDisplay : WorldDisplay, ICustomPausable
    {
        private MaterialFade materialFadeComponent;

        private bool materialFadeEnabled;

        private WorldObject worldObject;

        private readonly DisplayObjectContainer render;

        private readonly Lazy<IReadOnlyList<EmbeddedAnimatorComponent>> animators;

        public float UniformScale
        {
            get { return worldObject.UniformScale; }
            set { worldObject.UniformScale = value; }
        }

        public bool FadeEnabled
        {
            get => materialFadeEnabled;
            set
            {
                materialFadeEnabled = value;
                // Enabling reuses or adds a MaterialFade on the hosted object, and disabling
                // removes it. If the object is missing, the field stays null, so setting true
                // again tries once more and the frame handler skips the fade.
                if (materialFadeEnabled && materialFadeComponent == null)
                {
                    materialFadeComponent = worldObject?.GameObject?.GetOrAddComponent<MaterialFade>();
                }
                else if (!materialFadeEnabled && materialFadeComponent != null)
                {
                    worldObject?.GameObject?.RemoveComponent(materialFadeComponent);
                    materialFadeComponent = null;
                }
            }
        }

        public bool IsDisposed { get; set; }

        /// <summary>
        /// Passes a null rootParent to the main constructor.
        /// </summary>
        public BdaeDisplay(GameObject obj, DisplayObjectContainer render, bool showBehindRender = false) : this(obj, null, render, showBehindRender)
        {
        }

        public BdaeDisplay(GameObject obj, GameObject rootParent, DisplayObjectContainer render, bool showBehindRender = false) : base(rootParent)
        {
            AddedToStage += BdaeDisplay_AddedToStage;
            RemovedFromStage += BdaeDisplay_RemovedFromStage;
            // The handler is attached to the container rather than to this display, so it runs on
            // the container's frames and must be detached on removal.
            render.EnterFrame += BdaeDisplay_EnterFrame;

            NearPlane = 100;
            FarPlane = 10000;

            if (showBehindRender)
            {
                // Index 0 puts this display ahead of the container's existing children.
                render.AddChildAt(this, 0);
            }
            else
            {
                render.AddChild(this);
            }

            worldObject = new WorldObject(obj);
            // Parents the object under RootObject right away, before it is wrapped as a child of
            // this display.
            RefreshRootObject();

            AddChild(worldObject);
            this.render = render;
            // The list is built on the first Pause or Resume from the components that are active
            // then. Later changes are not picked up, and an empty result is kept if RootObject is
            // still null.
            animators = new Lazy<IReadOnlyList<EmbeddedAnimatorComponent>>(CollectAnimators); 
        }

        private void BdaeDisplay_AddedToStage(object sender, EventArgs e)
        {
            // Re-applies the parenting each time the display reaches the stage.
            RefreshRootObject();
        }

        private void BdaeDisplay_EnterFrame(object sender, EventArgs e)
        {
            // While the game is paused the fade is left unchanged, so alpha changes show only
            // after play resumes.
            if (GameApplication.Instance.GetPlayMode() == PlayMode.kPause)
            {
                return;
            }

            if (materialFadeEnabled && materialFadeComponent != null)
            {
                materialFadeComponent.Fade = AbsoluteAlpha;
            }
        }

        private void BdaeDisplay_RemovedFromStage(object sender, EventArgs e)
        {
            // The AddedToStage handler stays attached, but after this the display is disposed and
            // no longer updates the fade.
            RemovedFromStage -= BdaeDisplay_RemovedFromStage;
            render.EnterFrame -= BdaeDisplay_EnterFrame;
            Dispose();
            IsDisposed = true;
        }

        public void RefreshRootObject()
        {
            if (worldObject?.GameObject != null)
            {
                worldObject.GameObject.Parent = RootObject;
            }
        }

        /// <summary>
        /// Hands the object to rootObj and drops the reference. After that, RefreshRootObject and
        /// FadeEnabled no longer act on the object.
        /// </summary>
        public void Unbind(GameObject rootObj)
        {
            if (worldObject?.GameObject != null)
            {
                worldObject.GameObject.Parent = rootObj;
                worldObject.GameObject = null;
            }
        }

        public void Pause()
        {
            animators.Value.ForEach(Pause);
        }

        public void Resume()
        {
            animators.Value.ForEach(Resume);
        }

        private void Pause(EmbeddedAnimatorComponent animator)
        {
            // Pausing also sets TimeMS to 0, and Resume does not restore it.
            animator.TimeScale = 0; 
            animator.TimeMS = 0; 
        }

        private void Resume(EmbeddedAnimatorComponent animator)
        {
            animator.TimeScale = 1; 
        }

        private List<EmbeddedAnimatorComponent> CollectAnimators()
        {
            // A null RootObject yields an empty list instead of throwing.
            return RootObject != null ? RootObject.AllActiveComponents.OfType<EmbeddedAnimatorComponent>().ToList() : Enumerable.Empty<EmbeddedAnimatorComponent>().ToList();
        }

    }
}
