/*
 * Runs one butterfly effect. Start validates the data and the seeker, then seeks from the creator
 * object and takes the highest-priority tile. If none is found, it uses a fake tile at the
 * creator's position instead. It schedules that tile's collection after Delay plus Duration and
 * launches a flyer from the creator to it with the same delay and duration, so the collection
 * lines up with the flyer's arrival. Init must come before Start, or the seeker is null and
 * validation stops the effect.
 */
using Game.DataTables.Skills;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class ButterflyEffect
    {
        private TargetSeeker targetSeeker;

        public ButterflyEffectData Data { get; set; }

        private Level Level => World.GetGlobalComponent<Level>();
        private World World => GameApplication.Instance.World;

        public void Init()
        {
            targetSeeker = new TargetSeeker(false);
            // Tiles that are protected or already have an action are left out of the candidates.
            targetSeeker.FilterFunc(tile => !tile.IsProtected && !tile.HasAction);
        }

        /// <summary>
        /// The &amp;&amp; only calls Data.Validate after the null checks pass, so it is never
        /// called on a null Data.
        /// </summary>
        public bool Validate() =>
            new Validator
            {
                ValidateTargets = new[]
                {
                    new NullValidateTarget { Target = Data, TargetName = nameof(Data)},
                    new NullValidateTarget { Target = targetSeeker, TargetName = nameof(targetSeeker)}
                }
            }.ValidateAndLogAssert() && Data.Validate();


        public void Start()
        {
            // When validation fails, nothing is collected and no flyer is created.
            if (!Validate())
            {
                return;
            }

            targetSeeker.StartSeek(Data.CreatorGameObject);

            var targetTile = GetTargetTile();
            CollectTile(targetTile);
            CreateFlyerTo(targetTile.GameObject);
        }

        private void CollectTile(Tile tile)
        {
            var cluster = new Cluster(Time.Zero, ClusterProviderType.User);
            cluster.AddElement(new ClusterElement
            {
                ActionOnEnd = EndingAction.Collect,
                CollectionDelay = Data.Delay + Data.Duration,
                Tile = tile,
            });

            Level.CollectCluster(cluster, true);
        }

        /// <summary>
        /// A fake tile stands in when the seeker finds no target, so the flyer still has somewhere
        /// to go.
        /// </summary>
        private Tile GetTargetTile() => GetTargetSeekerTargetTile() ?? GetFakeTargetTile();

        private Tile GetTargetSeekerTargetTile() => targetSeeker.PickHighestPriorityItem(Data.Priorities);

        private Tile GetFakeTargetTile() => Level.AddFakeTile(Data.CreatorGameObject.WorldPosition);

        private void CreateFlyerTo(GameObject flyerTarget)
        {
            EventManager.FlyerParameters parameters = CreateFlyerParameters(flyerTarget);
            // If nothing is subscribed to CreateFlyer, no flyer appears, but the collection has
            // already been scheduled.
            World.GetGlobalComponent<EventManager>().CreateFlyer?.Invoke(parameters, null);
        }

        private EventManager.FlyerParameters CreateFlyerParameters(GameObject flyerTarget) => new EventManager.FlyerParameters()
        {
            StartPosition = new Flyer.FlyerPosition(Data.CreatorGameObject),
            TargetPosition = new Flyer.FlyerPosition(flyerTarget),
            TemplateFilename = Data.FlyerTemplateFileName,
            FlyDurationOverride = Data.Duration,
            IntroDelay = Data.Delay
        };
    }
}
