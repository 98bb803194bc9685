/*
 * Creates and tracks UI flyers, which are one-shot visual effects loaded from template files that
 * travel from a start position to a target. Init builds a "UI_VFX" game object with two world
 * displays hung on the top and bottom render layers. Init must run before CreateFlyer, because
 * CreateVFX adds every effect to one of those displays. CreateFlyer builds the effect, chooses a
 * movement, wraps both in a FlyerTween and keeps it in a list so that Clear, Paused and Resumed
 * reach every running flyer. GameLogic.InProgressFlyerCount is raised for each effect and lowered
 * when its tween completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.CharacterSkills.Flyer;
using Game.Components;
using Game.Flyer;
using Game.Scripts;
using Game.Scripts.Events;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using UserInterface.Flyers;
using Matrix = Ixtarex.Engine.UI.Flash.Geom.Matrix;
using VFX = Ixtarex.Engine.UI.VFX.VFX;

namespace UserInterface.Utils
{
    internal class FlyerFactory
    {
        /// <summary>
        /// Created lazily on the first read of Instance; the constructor is private, so this is the
        /// only instance.
        /// </summary>
        private static FlyerFactory instance = null;

        public static FlyerFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FlyerFactory();
                }
                return instance;
            }
        }

        /// <summary>
        /// Display parents for effects created with topLayer true or false; they are null until
        /// Init runs and again after Kill.
        /// </summary>
        private WorldDisplay vfxManagerDisplayTopLayer = null;
        private WorldDisplay vfxManagerDisplayBottomLayer = null;
        private GameObject vfxRootObj = null;
        /// <summary>
        /// Running flyer tweens; each one removes itself in its completion callback.
        /// </summary>
        private List<FlyerTween> flyerTweens = new List<FlyerTween>();

        private FlyerFactory()
        {
        }

        internal void Init()
        {
            // Kill runs first, so a second Init releases the previous layers and root instead of
            // leaving them attached.
            Kill();

            vfxRootObj = Root.Instance.Stage.World.Root.AddGameObject(null, "UI_VFX");
            vfxRootObj.SetFlag(GameObject.FlagsType.CanSave, false);

            vfxManagerDisplayTopLayer = new WorldDisplay(null);
            Layers.TopRenderLayer.AddChild(vfxManagerDisplayTopLayer);
            vfxManagerDisplayTopLayer.RootObject.Name = "vfxManagerDisplayTopLayer";
            vfxManagerDisplayTopLayer.RootObject.MakeNameUnique();
            vfxManagerDisplayTopLayer.RootObject.Parent = vfxRootObj;

            vfxManagerDisplayBottomLayer = new WorldDisplay(null);
            Layers.BottomRenderLayer.AddChild(vfxManagerDisplayBottomLayer);
            vfxManagerDisplayBottomLayer.RootObject.Name = "vfxManagerDisplayBottomLayer";
            vfxManagerDisplayBottomLayer.RootObject.MakeNameUnique();
            vfxManagerDisplayBottomLayer.RootObject.Parent = vfxRootObj;
        }

        internal void Kill()
        {
            if (vfxManagerDisplayTopLayer != null)
            {
                // Each layer is detached from its render layer before disposal; Kill leaves
                // flyerTweens alone, and Clear handles those.
                vfxManagerDisplayTopLayer.Parent.RemoveChild(vfxManagerDisplayTopLayer);
                vfxManagerDisplayTopLayer.Dispose();
                vfxManagerDisplayTopLayer = null;
            }

            if (vfxManagerDisplayBottomLayer != null)
            {
                vfxManagerDisplayBottomLayer.Parent.RemoveChild(vfxManagerDisplayBottomLayer);
                vfxManagerDisplayBottomLayer.Dispose();
                vfxManagerDisplayBottomLayer = null;
            }

            if (vfxRootObj != null)
            {
                vfxRootObj.Destroy();
                vfxRootObj = null;
            }
        }

        internal void Clear()
        {
            // Kills every tween and then empties the list; unlike Kill, the layers and root object
            // stay in place.
            flyerTweens.ForEach(tween => tween.Kill());
            flyerTweens.Clear();
        }

        internal void Paused()
        {
            // Paused and Resumed only reach tweens already in the list; CreateFlyer checks
            // PauseComponent itself for new ones.
            flyerTweens.ForEach(tween => tween.Pause());
        }

        internal void Resumed()
        {
            flyerTweens.ForEach(tween => tween.Resume());
        }

        private VFX CreateVFX(string templateFilename, string pathTemplateFilename, Vector3 createAtPosition, bool topLayer, CreateOptions moverCreateOptions = CreateOptions.Instantiate)
        {
            // Counted here for each effect; the matching decrement is in CreateFlyer's completion
            // callback and is skipped if the game logic has been destroyed by then.
            Root.Instance.GameLogic.InProgressFlyerCount++;

            GameObject gameObject;
            // With a path template, the path object is placed at the position and the effect is
            // loaded under its child named "Mover" (searched recursively) using
            // moverCreateOptions. Without a path template, the effect is loaded directly and
            // moverCreateOptions is not used.
            if (!string.IsNullOrEmpty(pathTemplateFilename))
            {
                gameObject = Root.Instance.Stage.World.Root.AddGameObjectFromFile(pathTemplateFilename, null, createAtPosition);
                GameObject mover = gameObject.GetChildByName("Mover", true);
                mover.AddGameObjectFromFile(templateFilename, null, null, null, moverCreateOptions);
            }
            else
            {
                gameObject = Root.Instance.Stage.World.Root.AddGameObjectFromFile(templateFilename, null, createAtPosition, null, CreateOptions.Instantiate);
            }

            VFX vfx = new VFX(gameObject, templateFilename);
            // Puts the effect into a one-shot starting state: the animator is rewound to time 0,
            // looping is off and the matrix is the identity.
            if (vfx.AnimatorComponent != null)
            {
                vfx.AnimatorComponent.Time = 0f;
            }
            vfx.Loop = false;
            vfx.Matrix = Matrix.Identity;

            if (topLayer)
            {
                vfxManagerDisplayTopLayer.AddChild(vfx);
            }
            else
            {
                vfxManagerDisplayBottomLayer.AddChild(vfx);
            }

            // The game object is reparented under the chosen layer's root object, so it sits in
            // the same hierarchy as its display.
            vfx.GameObject.Parent = topLayer ? vfxManagerDisplayTopLayer.RootObject : vfxManagerDisplayBottomLayer.RootObject;
            vfx.SetPositionFromWorldPos(createAtPosition);
            vfx.UniformScale = 1.44f;

            // When the effect leaves the stage, its game objects are destroyed. In the path case,
            // the template instance under the mover is destroyed first, then the path object; that
            // instance is found by the template file name without its extension, so "fx/coin.xml"
            // is looked up as "coin".
            vfx.RemovedFromStage += (sender, e) =>
            {
                GameObject removedObject = (sender as VFX).GameObject;
                if (removedObject != null)
                {
                    if (!string.IsNullOrEmpty(pathTemplateFilename))
                    {
                        GameObject child = removedObject.GetChildByName(Path.GetFileNameWithoutExtension(templateFilename), true);
                        child?.Destroy();
                    }
                    removedObject.Destroy();
                }
            };

            return vfx;
        }

        private IFlyerMovement CreateFlyerMovement(VFX vfx, EventManager.FlyerParameters flyerParams)
        {
            IFlyerMovement movement = null;

            // Path needs a non-empty PathTemplateFilename, and Linear always gives
            // LinearFlyerMovement. Any other type, or Path without a template, falls back to
            // SmoothFlyerMovement below.
            switch (flyerParams.MovementType)
            {
                case EventManager.FlyerParameters.FlyerMovementType.Path:
                    if (!string.IsNullOrEmpty(flyerParams.PathTemplateFilename))
                    {
                        movement = new PathFlyerMovement(vfx, flyerParams);
                    }
                    // Only the Path case logs this warning, and only when the template name was
                    // empty.
                    Log.WarningWhen(movement == null, "Fallback movement, because the PathTemplate is invalid = [" + flyerParams.PathTemplateFilename + "]!");
                    break;
                case EventManager.FlyerParameters.FlyerMovementType.Linear:
                    movement = new LinearFlyerMovement(flyerParams);
                    break;
            }

            if (movement == null)
            {
                movement = new SmoothFlyerMovement(flyerParams);
            }

            if (flyerParams.UseRandomOffsetCurve)
            {
                // The random offset wraps whichever movement was chosen, so it adds to that
                // movement rather than replacing it.
                movement = new OffsetFlyerMovement(flyerParams, movement);
            }

            return movement;
        }

        public void CreateFlyer(EventManager.FlyerParameters flyerParams, Action<EventManager.FlyerReturnParameters> dataReturnCallback)
        {
            Log.ErrorWhen(flyerParams.TargetPosition == null, "Flyer target is null!");

            // With an Invalid reference type, nothing is created and dataReturnCallback is never
            // called.
            if (flyerParams.TargetPosition.RefType != FlyerPosition.ReferenceType.Invalid)
            {
                // IntroPosition, when set, replaces StartPosition as the spawn point, but
                // StartPosition is still passed to the tween as the flight start.
                Vector3 startPosition = flyerParams.IntroPosition ?? (Vector3)flyerParams.StartPosition;
                VFX vfx = CreateVFX(flyerParams.TemplateFilename, flyerParams.PathTemplateFilename, startPosition, flyerParams.TopLayer, flyerParams.MoverCreateOptions);
                // Captured now so the callback can later check whether this game logic was
                // destroyed before the flyer finished.
                GameLogic gameLogic = Root.Instance.GameLogic;

                FlyerTween flyerTween = new FlyerTween(vfx, flyerParams.StartPosition, flyerParams.TargetPosition, CreateFlyerMovement(vfx, flyerParams),
                    flyerParams.FlySpeed, flyerParams.IntroDelay, flyerParams.OutroDelay, flyerParams.FlyDurationOverride,
                    tween =>
                    {
                        // For a destroyed game logic, the count and OnComplete are skipped, but
                        // the effect is still detached and the tween is still dropped from the
                        // list.
                        if (!gameLogic.Destroyed)
                        {
                            gameLogic.InProgressFlyerCount--;
                            flyerParams.OnComplete?.Invoke();
                        }
                        vfx.Parent.RemoveChild(vfx);
                        flyerTweens.Remove(tween);
                    },
                    flyerParams.SfxAction, flyerParams.EaseHelper);
                flyerTween.CancellationToken = flyerParams.CancellationToken;

                // Every FlyerLogic on the effect receives the flight duration, the parameters and
                // a converter from world positions to the effect's local space.
                foreach (FlyerLogic flyerLogic in vfx.GameObject.AllComponents.OfType<FlyerLogic>())
                {
                    flyerLogic.Init(flyerTween.GetFlyDuration(), flyerParams, v => VFXExtension.WorldToVFXLocal(vfx, v));
                }

                // A flyer created while the game is paused starts paused, matching the tweens
                // already paused through Paused().
                if (Root.GetGlobalComponent<PauseComponent>().Paused)
                {
                    flyerTween.Pause();
                }

                // Added before the callback runs, so Clear, Paused and Resumed reach it from this
                // point on.
                flyerTweens.Add(flyerTween);

                // FlyTime covers the whole lifetime; for example, a fly duration of 0.8 plus an
                // intro delay of 0.2 plus an outro delay of 0.1 gives 1.1.
                dataReturnCallback?.Invoke(new EventManager.FlyerReturnParameters
                {
                    FlyTime = flyerTween.GetFlyDuration() + flyerParams.IntroDelay + flyerParams.OutroDelay
                });
            }
        }
    }
}
