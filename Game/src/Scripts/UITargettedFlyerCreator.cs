/*
 * Sends a flyer from its game object toward a point found through a UI path, and shows an impact
 * effect when the flyer completes. The target's world position is looked up on start and again
 * after each stage transition, and OnStop removes that subscription. CreateFlyer first calls
 * Validate. Validate makes sure a parameters object exists, fills in its start and target
 * positions, and attaches the impact handler. CreateFlyer then hands the parameters to the event
 * manager.
 */
using Game.Flyer;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class UITargettedFlyerCreator : Component, IFastAccess
    {
        public string FlyerTargetUIPath { get; set; } = string.Empty;

        public Vector3 FlyerTargetPositionOffset { get; set; }

        public string ImpactVfxTemplateFilename { get; set; }


        public EventManager.FlyerParameters FlyerParameters { get; set; }

        /// <summary>
        /// Fetched from the world each time it is read, not stored.
        /// </summary>
        private EventManager EventManager { get => World.GetGlobalComponent<EventManager>(); }

        private Vector3 flyerTargetWorldPosition;

        public override void OnStart()
        {
            InitFlyerTargetWorldPosition();
            EventManager.OnStageTransitionFinished += HandleStageTransitionFinished;
        }

        public override void OnStop()
        {
            EventManager.OnStageTransitionFinished -= HandleStageTransitionFinished;
        }

        private void HandleStageTransitionFinished(Stage _)
        {
            InitFlyerTargetWorldPosition();
        }

        public void CreateFlyer()
        {
            Validate();
            EventManager.CreateFlyer.Invoke(FlyerParameters, null);
        }


        public void Validate()
        {

            if (FlyerParameters == null)
            {
                FlyerParameters = new EventManager.FlyerParameters();
            }
            // Both positions are refreshed on every call. The handler is then removed before being
            // added, so OnComplete keeps a single CreateVfx handler however often Validate runs.
            FlyerParameters.StartPosition = CreateFlyerStartPosition();
            FlyerParameters.TargetPosition = CreateFlyerTargetPosition();
            (FlyerParameters.OnComplete) -= CreateVfx;
            (FlyerParameters.OnComplete) += CreateVfx;
            FlyerTargetUIPath = FlyerTargetUIPath ?? string.Empty;
        }

        private void CreateVfx()
        {
           // The impact appears at the target position stored in the parameters when the flyer was
           // set up.
           World.GetGlobalComponent<EventManager>().CreateVFX.Invoke( ImpactVfxTemplateFilename,(Vector3)FlyerParameters.TargetPosition,null);
        }

        private void InitFlyerTargetWorldPosition()
        {
            // Nothing happens if no UI_GetPosition handler is set.
            EventManager.UI_GetPosition?.Invoke(FlyerTargetUIPath, (result) =>
            {
                // A null result keeps the previous value, so a failed lookup leaves the last known
                // target in place.
                flyerTargetWorldPosition = result ?? flyerTargetWorldPosition;
            });
        }

        private FlyerPosition CreateFlyerStartPosition()
        {
            return new FlyerPosition(GameObject.WorldPosition);
        }

        private FlyerPosition CreateFlyerTargetPosition()
        {
            // The offset is added in world space. For example, a target of (10,5,0) plus an offset
            // of (0,1,0) gives (10,6,0).
            return new FlyerPosition(flyerTargetWorldPosition + FlyerTargetPositionOffset);
        }
    }
}
