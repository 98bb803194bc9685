/*
 * Clips main-view rendering to a horizontal band given by VerticalClipping, as fractions of screen
 * height. BeginPass applies the rectangle only when the most recent OnRender reported the main
 * view. When the main camera is narrower than its target aspect ratio, the band is pulled toward
 * the screen centre. Once a level starts, or at start if the current tutorial starts with a level,
 * HackIOSScissor reassigns the render layers of a "TopScene" sprite.
 */
using System.Linq;
using Game.Scripts.Events;
using Game.Utils;
using Game.Tutorials;
using Ixtarex.Engine;
using static Ixtarex.Engine.GraphicsSystem;
namespace Game.Components
{
    public class ScissorManager : RenderLayerSubpassComponent
    {
        EventManager eventManager;
        /// <summary>
        /// Recorded by OnRender and read by BeginPass, so it reflects the most recently rendered
        /// view.
        /// </summary>
        bool isMainView = false;
        GameObject topSceneObject;
        
        public ClippingInfo VerticalClipping { get; set; }
        public bool UseMainCameraTargetAspectRatio { get; set; }
        public ScissorManager()
        {
            // Binds this subpass to the main view layer before any pass runs.
            RenderLayer = EnumExtensions.ToInt(World.RenderLayer.MainView);
        }

        // Technically we should be able to use a render payload. Turns out that set scissor state
        // is reset to defaults with a new render payload gets bound. Because of that we need to create
        // a custom component.
        protected override void BeginPass(RenderPassState state)
        {
            // For other views the pass state is left unchanged.
            if (isMainView)
            {
                state.ScissorTestEnable = true;
                state.Scissor = ScissorRectangle;
                base.BeginPass(state);
            }
           
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            isMainView = renderInfo.IsMainView;
        }

        public float CalculateActualTop()
        {
            var beginPercent = VerticalClipping.BeginPercent;
            
            if (IsTallerThanTarget())
            {
                var camera = World.MainCamera;
                // Remaps around the screen centre by AspectRatio / TargetAspectRatio; e.g. begin
                // 0.1, ratios 0.5 and 1.0 give (0.1 - 0.5) * 0.5 + 0.5 = 0.3.
                beginPercent = (beginPercent - 0.5f) * camera.AspectRatio / camera.TargetAspectRatio + 0.5f;
            }
            return beginPercent;
        }

        public float CalculateActualBottom()
        {
            var endPercent = VerticalClipping.EndPercent;
            if (IsTallerThanTarget())
            {
                var camera = World.MainCamera;
                endPercent = (endPercent - 0.5f) * camera.AspectRatio / camera.TargetAspectRatio + 0.5f;
            }
            return endPercent;
        }

        bool IsTallerThanTarget()
        {
            // The null and zero checks keep the remap in CalculateActualTop and
            // CalculateActualBottom from dividing by a zero target ratio.
            if (UseMainCameraTargetAspectRatio)
            {
                var camera = World.MainCamera;
                return camera != null
                       && camera.TargetAspectRatio != 0
                       && (camera.AspectRatio < camera.TargetAspectRatio);
            }
            return false;
        }

        public AxisBox2 ScissorRectangle
        {
            get
            {
                var top = CalculateActualTop();
                var bottom = CalculateActualBottom();
                float left = 0;
                float right = 0;

                left *= RenderTarget.ScreenRenderTarget.Width;
                top *= RenderTarget.ScreenRenderTarget.Height;
                right = (1.0f - right) * RenderTarget.ScreenRenderTarget.Width;
                // The bottom edge is measured up from the screen bottom; e.g. end 0.2 at height
                // 1000 gives 800, while top 0.1 gives 100.
                bottom = (1.0f - bottom) * RenderTarget.ScreenRenderTarget.Height;
                
                return AxisBox2.FromOrderedPoints(new Vector2(left, top), new Vector2(right, bottom));
            }
        }

        public override void OnStart()
        {
            eventManager = World.GetGlobalComponent<EventManager>();
            // LevelStarted unsubscribes itself, so the adjustment runs at most once per
            // subscription.
            eventManager.OnLevelStarted += LevelStarted;

            if (World.GetGlobalComponent<TutorialManager>().CurrentTutorial?.StartWithLevel == true)
            {
                HackIOSScissor();
            }
        }

        public override void OnStop()
        {
            // Removing a handler that LevelStarted already removed has no effect.
            eventManager.OnLevelStarted -= LevelStarted;
        }

        private void LevelStarted()
        {
            eventManager.OnLevelStarted -= LevelStarted;
            HackIOSScissor();
        }

        public void HackIOSScissor()
        {
            topSceneObject = World.LevelComponents.GetChildByName("TopScene", true);
            if (topSceneObject == null) { return; }

            // Only the first child whose name contains "TopScene" is changed; if there is none,
            // nothing happens.
            var topUISprite = topSceneObject.Children.Where(go => go.Name.Contains("TopScene")).FirstOrDefault();

            if (topUISprite != null)
            {
                topUISprite.RenderLayers = "Culling + 2110";

                return;
            }
        }
    
        
    }
}
