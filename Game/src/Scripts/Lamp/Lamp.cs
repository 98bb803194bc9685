/*
 * A lamp tile component that counts as turned on when its destructible item is at full health. On
 * start it validates that Destructible is set and disables itself if not; once the world has
 * started, it ensures a CollectObserver exists.
 */
using Game.Scripts.Destructible;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.Lamp
{
    [Component("Scripts/LevelMechanics/Lamp")]
    public class Lamp : Component
    {
        public DestructibleItem Destructible { get; set; }
        /// <summary>
        /// For example, 3 of 3 health is on and 2 of 3 is off; any damage turns the lamp off.
        /// </summary>
        public bool IsTurnedOn => Destructible.CurrentHealth == Destructible.MaximumHealth;

        public override void OnStart() => Init();
        
        [Verb]
        public bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = GameObject.Name + ".Lamp",
                ValidateTargets = new NullValidateTarget[]
                {
                    new NullValidateTarget() {Target = Destructible, TargetName = "Destructible"}
                }
            };

            return validator.ValidateAndLogAssert();
        }

        private void Init()
        {
            if (Validate() == false)
            {
                Enabled = false;
                return;
            }

            // Lamps started before the world has started do not request an observer here.
            if (GameApplication.Instance.World.Started)
            {
                CollectObserverCreator collectObserverCreator = new CollectObserverCreator();
                collectObserverCreator.EnsureInstance();
            }
        }
    }
}
