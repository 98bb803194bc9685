/*
 * Draws faded strips along the upper and lower edges of the board by rendering the top scene into
 * a screen-sized off-screen target and showing it through two screen meshes whose materials also
 * sample a fade texture. OnStart builds the render target, finds the "TopScene" object and a
 * camera, binds textures into the materials, hides the component and subscribes to level and stage
 * events. Each post-update advances two 0-to-1 edge transitions and, while one is running or
 * Clipping has changed, rewrites the scissor manager's vertical clipping and moves the meshes to
 * match. Stage events restart those transitions from their current value, and OnStop unsubscribes
 * and disposes the GPU resources on the render context.
 */
using System.ComponentModel;
using System.Linq;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Utils;
using Game.Utils.Transitioning;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
	/// <summary>
	/// Registered under this editor path; allowMultiple is false.
	/// </summary>
	[Component("Components/Board edge fade", allowMultiple: false)]
    public class BoardEdgeFade : Component, IFastAccess
    {
        private const string kReferencesCategory = "References";
        private const string kConfigCategory = "Config";

        /// <summary>
        /// Material parameter and technique-modifier names looked up in InitializeMesh and the
        /// FadeRatio setter; they must match names the assigned materials define.
        /// </summary>
        private const string kDiffuseTextureParameterName = "DiffuseTexture";
        private const string kFadeTextureParameterName = "FadeTexture";
        private const string kFadeRatioParameterName = "FadeRatio";
        private const string kFadeToTextureModifierName = "FadeToTexture";
        private const string kOpacityParameterName = "Opacity";

        /// <summary>
        /// Object rendered into renderTarget each post-update while a mesh is enabled; looked up by
        /// the name "TopScene".
        /// </summary>
        public GameObject TopSceneObject { get; private set; }
        /// <summary>
        /// Screen-sized target; its color texture is bound as the diffuse texture of both
        /// materials, so it must exist before InitializeMesh runs.
        /// </summary>
        private RenderTarget renderTarget;
        /// <summary>
        /// Used both to render the top scene and to convert world distances into screen ratios in
        /// CalculateTileRadiusScreenSize.
        /// </summary>
        private CameraComponent camera;
        /// <summary>
        /// Highest and lowest stage by world Y, set when the staged level starts; a stage event for
        /// that stage drives the matching edge toward 0.
        /// </summary>
        private Stage topStage;
        private Stage bottomStage;
        private EventManager eventManager;

        /// <summary>
        /// True when the level's top end is Opened; the upper edge then ignores stage events after
        /// its initial transition to 1.
        /// </summary>
        private bool enabledOnTop;
        private bool enabledOnBottom;

        /// <summary>
        /// Null means the fade-to-texture modifiers are switched off.
        /// </summary>
        private float? fadeRatio;
        private Texture fadeTexture;
        private IMaterialParameter upperFadeRatioParameter;
        private IMaterialParameter lowerFadeRatioParameter;
        private Material.TechniqueModifier upperFadeToTextureModifier;
        private Material.TechniqueModifier lowerFadeToTextureModifier;

        private ClippingInfo clipping;

        /// <summary>
        /// Current inset per edge, moving linearly between 0 and 1; null until the staged level
        /// starts, read as 0 meanwhile.
        /// </summary>
        private Transitioning<float> upperTransition;
        private Transitioning<float> lowerTransition;

        [Category("References")]
        public ScreenMesh UpperMesh { get; set; }

        [Category("References")]
        public ScreenMesh LowerMesh { get; set; }

        [Category("References")]
        public MaterialComponent UpperMaterial { get; set; }

        [Category("References")]
        public MaterialComponent LowerMaterial { get; set; }

        /// <summary>
        /// Height of each edge strip as a multiple of the tile radius in screen units.
        /// </summary>
        [Category("Config")]
        public float Width { get; set; } = 1.0f;

        /// <summary>
        /// Base vertical clipping; the setter marks the edges dirty so the next OnPostUpdate
        /// recomputes them even with no transition running.
        /// </summary>
        [Category("Config")]
        public ClippingInfo Clipping
        {
            get
            {
                return clipping;
            }
            set
            {
                clipping = value;
                isClippingDirty = true;
            }
        }

        /// <summary>
        /// Fraction of the tile radius by which each mesh is pushed past the scissor boundary.
        /// </summary>
        [Category("Config")]
        public float ScissorOverflow { get; set; } = 0.1f;

        [Category("Config"), FileName("Texture", "*.tga;*.png")]
        public string FadeTextureFileName { get; set; }

        /// <summary>
        /// Duration given to every new edge transition.
        /// </summary>
        [Category("Config")]
        public Time TransitionTime { get; set; } = Time.FromSeconds(1f);

        /// <summary>
        /// Hidden from the property grid; setting a value turns on both fade-to-texture modifiers
        /// and passes it to the fade ratio parameters, null turns the modifiers off. Before
        /// InitializeMesh, or for a side with no material, the modifiers and parameters are null
        /// and only the field is stored.
        /// </summary>
        [Browsable(false)]
        public float? FadeRatio
        {
            get
            {
                return fadeRatio;
            }
            set
            {
                if (value.HasValue)
                {
                    fadeRatio = GameMath.Clamp01(value.Value);
                    if (upperFadeToTextureModifier != null)
                    {
                        upperFadeToTextureModifier.Enabled = true;
                    }
                    upperFadeRatioParameter?.SetValue(value.Value);
                    if (lowerFadeToTextureModifier != null)
                    {
                        lowerFadeToTextureModifier.Enabled = true;
                    }
                    lowerFadeRatioParameter?.SetValue(value.Value);
                }
                else
                {
                    fadeRatio = null;
                    if (upperFadeToTextureModifier != null)
                    {
                        upperFadeToTextureModifier.Enabled = false;
                    }
                    if (lowerFadeToTextureModifier != null)
                    {
                        lowerFadeToTextureModifier.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the render target must exist before InitializeMesh binds its texture, and
        /// the camera before UpdateEdges measures tile size. UpdateEdges(0, 0) places both edges
        /// fully inset before any transition exists.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            Validate();

            CreateRenderTarget();
            InitializeTopScene();
            InitializeCamera();
            InitializeMesh();
            InitializeStages();

            var scissorManger = World.GetGlobalComponent<ScissorManager>();

            UpdateEdges(0, 0);

            // Hide material by default
            GameObject.Enabled = false;

            // The manager is kept so OnStop can unsubscribe the same handlers.
            eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnLevelStarted += LevelStarted;
            eventManager.OnCharacterLandedOnTopScene += CharacterLandedOnTopScene;
            eventManager.OnStageTransitionStarted += StageTransitionStarted;
            eventManager.OnStageTransitionFinished += StageTransitionFinished;
        }

        /// <summary>
        /// Handlers are removed before references are cleared, so no event reaches a half-stopped
        /// component.
        /// </summary>
        public override void OnStop()
        {
            eventManager.OnLevelStarted -= LevelStarted;
            eventManager.OnCharacterLandedOnTopScene -= CharacterLandedOnTopScene;
            eventManager.OnStageTransitionStarted -= StageTransitionStarted;
            eventManager.OnStageTransitionFinished -= StageTransitionFinished;
            eventManager = null;

            TopSceneObject = null;
            camera = null;
            upperFadeRatioParameter = null;
            lowerFadeRatioParameter = null;
            upperFadeToTextureModifier = null;
            lowerFadeToTextureModifier = null;
            topStage = null;
            bottomStage = null;
            upperTransition = null;
            lowerTransition = null;
            // Texture and render target are disposed on the render context with
            // RunAsynchronouslyAndWait, and only then does base.OnStop run.
            GameApplication.Instance.RenderContext.Run(() =>
            {
                fadeTexture?.Dispose();
                fadeTexture = null;
                renderTarget?.Dispose();
                renderTarget = null;
            }, SynchronizationContextRunOption.RunAsynchronouslyAndWait);

            base.OnStop();
        }

        /// <summary>
        /// Set by the Clipping setter and cleared after UpdateEdges in OnPostUpdate.
        /// </summary>
        private bool isClippingDirty = false;

        public override void OnPostUpdate()
        {
            // Activity is sampled before Update, so the frame in which a transition reaches its
            // end still calls UpdateEdges with the final value.
            bool wasUpperTransitionActive = upperTransition?.IsTransitioning == true;
            upperTransition?.Update(World.DeltaTime);
            bool wasLowerTransitionActive = lowerTransition?.IsTransitioning == true;
            lowerTransition?.Update(World.DeltaTime);

            ScissorManager scissorManger = World.GetGlobalComponent<ScissorManager>();
            if ((wasUpperTransitionActive || wasLowerTransitionActive) || isClippingDirty)
            {
                // A missing transition counts as inset 0, the same as the initial UpdateEdges(0,
                // 0).
                float upperInset = upperTransition?.Current ?? 0;
                float lowerInset = lowerTransition?.Current ?? 0;
                UpdateEdges(upperInset, lowerInset);
                isClippingDirty = false;
            }

            // Render top scene if needed
            var renderTopScene = UpperMesh.Enabled || LowerMesh.Enabled;
            // The off-screen render is skipped when both meshes are hidden, since nothing samples
            // the target then.
            if (renderTopScene)
            {
                World.RenderAsync(renderTarget, camera, RenderFilter.AllSprites, TopSceneObject);
            }
        }

        /// <summary>
        /// An inset of 1 leaves the configured clipping as is; 0 pulls it in by a full edge.
        /// Example: BeginPercent 0.1, edgeSize 0.05, upperInset 0.5, UpperMesh enabled gives 0.1 -
        /// 0.5 * 0.05 = 0.075.
        /// </summary>
        private void UpdateEdges(float upperInset, float lowerInset)
        {
            var tileRadiusScreenSize = CalculateTileRadiusScreenSize();
            var scissorOverflowRadius = tileRadiusScreenSize * ScissorOverflow;

            // Example: tile radius 0.08 with Width 1 and ScissorOverflow 0.1 gives edgeSize 0.08
            // and overflow 0.008.
            var edgeSize = tileRadiusScreenSize * Width;

            var scissorManger = World.GetGlobalComponent<ScissorManager>();
            // A disabled mesh adds a third of an edge back, so with edgeSize 0.06 its side's
            // percent grows by 0.02.
            scissorManger.VerticalClipping = new ClippingInfo()
            {
                BeginPercent = Clipping.BeginPercent - ((1 - upperInset) * edgeSize) + (UpperMesh.Enabled ? 0 : edgeSize / 3f),
                EndPercent = Clipping.EndPercent - ((1 - lowerInset) * edgeSize) + (LowerMesh.Enabled ? 0 : edgeSize / 3f),
            };

            // Meshes are placed from the scissor manager's resulting top and bottom, so clipping
            // must be set first; with both meshes hidden they are left where they are.
            bool shouldUpdateMeshes = UpperMesh.Enabled || LowerMesh.Enabled;
            if (shouldUpdateMeshes)
            {
                // With actual top 0.1 and the example sizes, the upper mesh spans 0.092 to 0.172.
                UpperMesh.Top = scissorManger.CalculateActualTop() - scissorOverflowRadius;
                UpperMesh.Bottom = UpperMesh.Top + edgeSize;

                LowerMesh.Bottom = 1 - scissorManger.CalculateActualBottom() + scissorOverflowRadius;
                LowerMesh.Top = LowerMesh.Bottom - edgeSize;
            }
        }

        /// <summary>
        /// For each edge not fixed by an open level end, the target is 0 when the stage is the
        /// extreme stage on that side and 1 otherwise. Each call replaces the transition starting
        /// from its current value, so a reversal midway does not jump.
        /// </summary>
        private void StageTransitionStarted(Stage stage)
        {
            if (!enabledOnTop)
            {
                bool active = stage != topStage;
                IntializeEdgeTransition(ref upperTransition, active);
            }

            if (!enabledOnBottom)
            {
                bool active = stage != bottomStage;
                IntializeEdgeTransition(ref lowerTransition, active);
            }
        }

        /// <summary>
        /// Reapplies the same rule once the transition ends; if the value is already at its target
        /// the new transition starts and ends at the same value.
        /// </summary>
        private void StageTransitionFinished(Stage stage)
        {
            if (!enabledOnTop)
            {
                bool active = stage != topStage;
                IntializeEdgeTransition(ref upperTransition, active);
            }

            if (!enabledOnBottom)
            {
                bool active = stage != bottomStage;
                IntializeEdgeTransition(ref lowerTransition, active);
            }
        }

        /// <summary>
        /// Landing on the top scene is the other trigger that shows the effect.
        /// </summary>
        private void CharacterLandedOnTopScene(GameObject characterObject)
        {
            ActivateBoardEdgeFade();
        }

        /// <summary>
        /// While character selection is active the effect stays hidden until
        /// CharacterLandedOnTopScene fires.
        /// </summary>
        private void LevelStarted()
        {
            var characterSelector = World.GetGlobalComponent<GameLogic>().CharacterSelector;
            if (!characterSelector.Active)
            {
                ActivateBoardEdgeFade();
            }
        }

        /// <summary>
        /// Turning on the game object shows the effect; the meshes are hidden when either the
        /// performance option or the current tutorial disables the fade. Nothing here enables them
        /// again.
        /// </summary>
        private void ActivateBoardEdgeFade()
        {
            // Show material
            GameObject.Enabled = true;

            if (!FXEnableBoardEdgeFade || !TutorialEnableBoardEdgeFade)
            {
                UpperMesh.Enabled = false;
                LowerMesh.Enabled = false;
            }
        }

        /// <summary>
        /// Sized to the screen target when it is created, with an A8R8G8B8 color buffer and a D24S8
        /// depth-stencil buffer.
        /// </summary>
        private void CreateRenderTarget()
        {
            var width = RenderTarget.ScreenRenderTarget.Width;
            var height = RenderTarget.ScreenRenderTarget.Height;
            renderTarget = new RenderTarget(
                width,
                height,
                Ixtarex.Engine.PixelFormat.A8R8G8B8,
                Ixtarex.Engine.DepthFormat.D24S8,
                Ixtarex.Engine.RenderTargetOptions.None,
                ColorTextureName()
            );
        }

        private void InitializeTopScene()
        {
            TopSceneObject = World.LevelComponents.GetChildByName("TopScene", true);
        }

        /// <summary>
        /// Only the direct parent is checked before falling back to the world's main camera.
        /// </summary>
        private void InitializeCamera()
        {
            // Try to get camera from the parent, otherwise reference it from the current world
            camera = GameObject.Parent?.GetComponent<CameraComponent>();
            if (camera == null)
            {
                camera = World.MainCamera;
            }
        }

        private void Validate()
        {
        }

        /// <summary>
        /// Resource names given to the render target and the fade texture.
        /// </summary>
        private string ColorTextureName()
        {
            return "BoardEdgeFade-RenderTarget";
        }

        private string FadeTextureName()
        {
            return "BoardEdgeFade-Fade";
        }

        /// <summary>
        /// Vertex layout with one position, texture coordinate channel 0 and color channel 0,
        /// declared through attributes.
        /// </summary>
        public struct Vertex
        {
            [VertexPosition()]
            public Vector3 Position;

            [VertexTexture(0)]
            public Vector2 Texture;

            [VertexColor(0)]
            public Color32 Color;
        }

        /// <summary>
        /// Both materials share the one render target texture and one fade texture. A null material
        /// leaves its fade parameter and modifier null, which the FadeRatio setter skips.
        /// </summary>
        private void InitializeMesh()
        {
            fadeTexture = Texture.FromFile(FadeTextureFileName, FadeTextureName());
            if (UpperMaterial != null)
            {
                UpperMaterial.Material.GetParameter(kDiffuseTextureParameterName).SetValue(renderTarget.ColorTexture);
                UpperMaterial.Material.GetParameter(kFadeTextureParameterName).SetValue(fadeTexture);
                upperFadeRatioParameter = UpperMaterial.Material.GetParameter(kFadeRatioParameterName);
                upperFadeToTextureModifier = UpperMaterial.Material.TechniqueModifiers[kFadeToTextureModifierName];
            }
            if (LowerMaterial != null)
            {
                LowerMaterial.Material.GetParameter(kDiffuseTextureParameterName).SetValue(renderTarget.ColorTexture);
                LowerMaterial.Material.GetParameter(kFadeTextureParameterName).SetValue(fadeTexture);
                lowerFadeRatioParameter = LowerMaterial.Material.GetParameter(kFadeRatioParameterName);
                lowerFadeToTextureModifier = LowerMaterial.Material.TechniqueModifiers[kFadeToTextureModifierName];
            }
        }

        /// <summary>
        /// Projects the point at world origin on this object's depth and one 1.5 / 0.4 = 3.75 units
        /// higher, and returns the Y gap between their screen ratios.
        /// </summary>
        private float CalculateTileRadiusScreenSize()
        {
            var reference = Vector3.Zero.WithZ(GameObject.WorldPosition.Z);
            var centerToPerimeter = camera.WorldToScreenRatio(reference) - camera.WorldToScreenRatio(reference.WithY(1.5f / 0.4f));

            return centerToPerimeter.Y;
        }

        /// <summary>
        /// enabledOnBottom is set to false just above, so the handler is always attached and the
        /// lower edge always follows stage events.
        /// </summary>
        private void InitializeStages()
        {
            var level = World.GetGlobalComponent<Level>();
            enabledOnTop = level.TopEndType == Scripts.EndType.Opened;
            enabledOnBottom = false;

            if (!enabledOnTop || !enabledOnBottom)
            {
                var stagedLevel = World.GetGlobalComponent<StagedLevel>();
                // The cast picks the Action delegate type for the event. On start, the upper edge
                // heads to 1 and the lower edge heads to 1 only when there is more than one stage;
                // with one stage it stays at 0.
                stagedLevel.OnStarted += (System.Action)(() =>
                {
                    if (!enabledOnTop)
                    {
                        topStage = stagedLevel.Stages.MaxBy(stage => stage.GameObject.WorldPosition.Y);
                    }

                    if (!enabledOnBottom)
                    {
                        bottomStage = stagedLevel.Stages.MinBy(stage => stage.GameObject.WorldPosition.Y);
                    }

                    IntializeEdgeTransition(ref upperTransition, true);
                    IntializeEdgeTransition(ref lowerTransition, stagedLevel.Stages.Count > 1);
                });
            }
        }

        /// <summary>
        /// Starts from the current inset, or 0 when none exists, and moves linearly to 1 when
        /// enabled or 0 otherwise over TransitionTime. Replacing through ref lets callers update
        /// either edge.
        /// </summary>
        private void IntializeEdgeTransition(ref Transitioning<float> transition, bool enabled)
        {
            var start = transition?.Current ?? 0;
            var end = enabled ? 1 : 0;

            transition = new LinearFloatTransitioning(start, end, TransitionTime, true);
        }

        /// <summary>
        /// Defaults to true when no performance option applier is present.
        /// </summary>
        private bool FXEnableBoardEdgeFade
        {
            get
            {
                var option = World.GetGlobalComponent<GamePerformanceOptionApplier>();
                return option?.EnableBoardEdgeFade ?? true;
            }
        }

        /// <summary>
        /// Defaults to true when there is no tutorial manager or no current tutorial.
        /// </summary>
        private bool TutorialEnableBoardEdgeFade
        {
            get
            {
                var tutorial = World.GetGlobalComponent<Tutorials.TutorialManager>();
                return tutorial?.CurrentTutorial?.BoardEdgeFadeEnabled ?? true;
            }
        }

        #region IFastAccess

        /// <summary>
        /// A nonzero level is passed to the base class with level reduced by one. Tokens 23 and 27
        /// go through the property setters, so Clipping marks the edges dirty and FadeRatio toggles
        /// the modifiers, while 14 and 8 write the raw fields. Unknown tokens throw
        /// FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) base.SetFastValue(token, level - 1, value);
            else switch(token)
            {
                case 1: this.renderTarget = (RenderTarget)value; break;
                case 2: this.camera = (CameraComponent)value; break;
                case 3: this.topStage = (Stage)value; break;
                case 4: this.bottomStage = (Stage)value; break;
                case 5: this.eventManager = (EventManager)value; break;
                case 6: this.enabledOnTop = (bool)value; break;
                case 7: this.enabledOnBottom = (bool)value; break;
                case 8: this.fadeRatio = (float?)value; break;
                case 9: this.fadeTexture = (Texture)value; break;
                case 10: this.upperFadeRatioParameter = (IMaterialParameter)value; break;
                case 11: this.lowerFadeRatioParameter = (IMaterialParameter)value; break;
                case 12: this.upperFadeToTextureModifier = (Material.TechniqueModifier)value; break;
                case 13: this.lowerFadeToTextureModifier = (Material.TechniqueModifier)value; break;
                case 14: this.clipping = (ClippingInfo)value; break;
                case 15: this.isClippingDirty = (bool)value; break;
                case 16: this.upperTransition = (Transitioning<float>)value; break;
                case 17: this.lowerTransition = (Transitioning<float>)value; break;
                case 18: this.UpperMesh = (ScreenMesh)value; break;
                case 19: this.LowerMesh = (ScreenMesh)value; break;
                case 20: this.UpperMaterial = (MaterialComponent)value; break;
                case 21: this.LowerMaterial = (MaterialComponent)value; break;
                case 22: this.Width = (float)value; break;
                case 23: this.Clipping = (ClippingInfo)value; break;
                case 24: this.ScissorOverflow = (float)value; break;
                case 25: this.FadeTextureFileName = (string)value; break;
                case 26: this.TransitionTime = (Time)value; break;
                case 27: this.FadeRatio = (float?)value; break;
                case 28: this.TopSceneObject = (GameObject)value; break;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Mirror of SetFastValue, using the same token numbers and level handling.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GetFastValue(token, level - 1);
			else switch(token)
            {
                case 1: return this.renderTarget;
                case 2: return this.camera;
                case 3: return this.topStage;
                case 4: return this.bottomStage;
                case 5: return this.eventManager;
                case 6: return this.enabledOnTop;
                case 7: return this.enabledOnBottom;
                case 8: return this.fadeRatio;
                case 9: return this.fadeTexture;
                case 10: return this.upperFadeRatioParameter;
                case 11: return this.lowerFadeRatioParameter;
                case 12: return this.upperFadeToTextureModifier;
                case 13: return this.lowerFadeToTextureModifier;
                case 14: return this.clipping;
                case 15: return this.isClippingDirty;
                case 16: return this.upperTransition;
                case 17: return this.lowerTransition;
                case 18: return this.UpperMesh;
                case 19: return this.LowerMesh;
                case 20: return this.UpperMaterial;
                case 21: return this.LowerMaterial;
                case 22: return this.Width;
                case 23: return this.Clipping;
                case 24: return this.ScissorOverflow;
                case 25: return this.FadeTextureFileName;
                case 26: return this.TransitionTime;
                case 27: return this.FadeRatio;
                case 28: return this.TopSceneObject;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Shared by all instances and filled on first use.
        /// </summary>
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// Synchronized on a static method locks the type, so the lazy creation of the map happens
        /// only once. A known key returns its token with the level in bits 24 and up: renderTarget
        /// at level 1 gives 1 | (1 &lt;&lt; 24) = 16777217. An unknown key is looked up in
        /// Component with level increased by one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int __NFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if(__FastAccessMap == null)
            __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(28)
            {
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(renderTarget)   ), 1  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(camera)         ), 2  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(topStage)       ), 3  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(bottomStage)    ), 4  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(eventManager)   ), 5  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(enabledOnTop)   ), 6  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(enabledOnBottom)), 7  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(fadeRatio)      ), 8  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(fadeTexture)    ), 9  },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(upperFadeRatioParameter)        ), 10 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(lowerFadeRatioParameter)        ), 11 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(upperFadeToTextureModifier)     ), 12 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(lowerFadeToTextureModifier)     ), 13 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(clipping)       ), 14 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(isClippingDirty)), 15 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(upperTransition)), 16 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(lowerTransition)), 17 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(UpperMesh)), 18 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(LowerMesh)), 19 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(UpperMaterial)), 20 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(LowerMaterial)), 21 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(Width)), 22 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(Clipping)), 23 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(ScissorOverflow)), 24 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(FadeTextureFileName)), 25 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(TransitionTime)), 26 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(FadeRatio)), 27 },
                { new FastTokenKey("[Game.dll]Game.Components.BoardEdgeFade", nameof(TopSceneObject)), 28 },
            };
            int fastAccessValue;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastAccessValue))
                return Component.__NFastAccessToken(fastTokenKey, level + 1);
            return fastAccessValue | (level << 24);
        }

        #endregion IFastAccess
    }
}
