/*
 * Attaches a reward-spawn VFX to a tile and moves it to the tile that replaces it. Animate creates
 * the VFX through EventManager and subscribes to OnTileReplacing. When the replaced tile is this
 * object, the handler unsubscribes, reparents the VFX to the new tile and adds an UpDownScaler.
 * animationParent is shared between the VFX callback and the replace handler, so whichever runs
 * last still places the VFX correctly.
 */
using Game.BoardEffects;
using Game.Scripts.Events;

namespace Game.Scripts.TileActions.TileSwoop.Vfx
{
    public class RewardSpawnAnimator : Ixtarex.Engine.Component
    {
        private const float kAnimationWorldPositionZ = 3f;

        public Settings.RewardSpawn.VfxSettings Settings { get; set; }
        public Ixtarex.Engine.GameObject Animation { get; private set; }
        private EventManager EventManager => World.GetGlobalComponent<EventManager>();

        private bool isAnimating;
        private Ixtarex.Engine.GameObject animationParent;

        #region Component Life Cycle Methods

        public override void OnStop() => StopListenTileReplacing();
        #endregion

        public void Animate()
        {
            // Repeated calls are ignored, so only one VFX and one subscription are made.
            if (this.isAnimating)
            {
                return;
            }

            this.isAnimating = true;
            CreateAnimation();
            StartListenTileReplacing();
        }

        private void CreateAnimation()
        {
            string templateName = this.Settings.AnimationSettings.TemplateName;
            EventManager.CreateVFX.Invoke(templateName, GameObject.WorldPosition, (Ixtarex.Engine.GameObject animation) =>
            {
                this.Animation = animation;
                // The VFX may arrive after a replacement has been handled, so the parent recorded
                // by AddAnimation takes precedence over this object.
                AddAnimation(this.animationParent ?? this.GameObject);
            });
        }

        private void StartListenTileReplacing()
        {
            EventManager eventManager = EventManager;
            eventManager.OnTileReplacing += OnTileReplacing;
        }

        private void StopListenTileReplacing()
        {
            EventManager eventManager = EventManager;
            eventManager.OnTileReplacing -= OnTileReplacing;
        }

        private void OnTileReplacing(Tile newTile, Tile tileToReplace)
        {
            bool isReplacedObjectRewardObject = tileToReplace.GameObject == GameObject;
            if (!isReplacedObjectRewardObject)
            {
                return;
            }

            AnimateGameObject(newTile.GameObject);
        }

        private void AnimateGameObject(Ixtarex.Engine.GameObject reward)
        {
            // Unsubscribing first means only the first matching replacement is handled.
            StopListenTileReplacing();
            AddAnimation(reward);
            AddUpDownScaler(reward);
        }

        private void AddAnimation(Ixtarex.Engine.GameObject gameObject)
        {
            // The parent is recorded even before the VFX exists, so the creation callback can
            // attach the VFX to it later.
            this.animationParent = gameObject;
            if (this.Animation == null)
            {
                return;
            }

            this.Animation.Parent = gameObject;
            this.Animation.LocalPosition = Ixtarex.Engine.Vector3.Zero.WithZ(kAnimationWorldPositionZ);
        }

        private void AddUpDownScaler(Ixtarex.Engine.GameObject gameObject)
        {
            UpDownScaler upDownScaler = gameObject.AddComponent<UpDownScaler>();
            upDownScaler.StartUpDownScaling(this.Settings.ScaleUpDownSettings);
        }
    }
}
