/*
 * Runs a fan that the player hits until it turns on and that turns off again after a number of
 * player moves. Turning on or off resets both counters and enables or disables the conveyor belt
 * object. While the fan is on, a player move observer calls DecreaseActivity at the end of each
 * move. Every hit or counted move plays the next animation clip. The fan disables itself if the
 * conveyor belt or the animation player is missing.
 */
using System.ComponentModel;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Scripts.TapLogic;

namespace Game.Scripts.Fan
{
    public class Fan : Component, IHittable
    {
        [Category("Config Parameters")]
        public int TurnOnHitCount { get; set; } = 3;
        
        [Category("Config Parameters")]
        public int TurnOffMoveCount { get; set; } = 3;
        
        [Category("Config Parameters")]
        public GameObject ConveyorBeltGameObject { get; set; } = null;
        
        [Category("Config Parameters")]
        public AnimationPlayer AnimationPlayer { get; set; } = null;

        [Category("Debug Parameters")]
        [Browsable(true)]
        public bool IsTurnedOn { get; private set; } = false;

        [Category("Debug Parameters")]
        [Browsable(true)]
        public int CurrentHitCount { get; private set; } = 0;
        
        [Category("Debug Parameters")]
        [Browsable(true)]
        public int CurrentMoveCount { get; private set; } = 0;
        
        private readonly PlayerMoveObserver playerMoveObserver = new PlayerMoveObserver();
        private Level Level => World.GetGlobalComponent<Level>();

        /// <summary>
        /// Each access builds a new Validator for this fan.
        /// </summary>
        private Validator Validator => new Validator(this);
        
        /// <summary>
        /// A valid fan starts on at creation, but OnStart turns it off again.
        /// </summary>
        protected override void OnCreate()
        {
            if (Validator.Validate())
            {
                TurnOn();
            }
            else 
            {
                Enabled = false;
            }
        }
        
        public override void OnActivate()
        {
            if (!Validator.Validate())
            {
                Enabled = false;
            }
        }

        public override void OnStart()
        {
            TurnOff();
            
            playerMoveObserver.Start();
        }
        
        public override void OnStop()
        {
            TurnOff();

            playerMoveObserver.Stop();
        }
        
        /// <summary>
        /// The cluster provider type is ignored, so every hit counts the same.
        /// </summary>
        public void Hit(ClusterProviderType clusterProviderType)
        {
            Hit();
        }

        [Category("Debug Functions")]
        [Verb]
        public void Hit()
        {
            // Hits made while the fan is on do not count toward the next turn-on.
            if (!Enabled || IsTurnedOn)
            {
                return;
            }

            // With TurnOnHitCount 3, hits 1 and 2 only animate. Hit 3 turns the fan on, which
            // resets the counter to 0, and then animates.
            CurrentHitCount++;
            if (CurrentHitCount >= TurnOnHitCount)
            {
                TurnOn();
            }

            // This runs after TurnOn, so the hit that turns the fan on also plays a clip.
            AnimationPlayer.PlayNextAnimation();
        }
        
        [Category("Debug Functions")]
        [Verb]
        public void DecreaseActivity()
        {
            if (!Enabled || !IsTurnedOn)
            {
                return;
            }

            // Each call comes from a finished player move. With TurnOffMoveCount 3, the third
            // counted move turns the fan off and still plays a clip.
            CurrentMoveCount++;
            if (CurrentMoveCount >= TurnOffMoveCount)
            {
                TurnOff();
            }

            AnimationPlayer.PlayNextAnimation();
        }

        [Category("Debug Functions")]
        [Verb]
        public void TurnOn()
        {
            if (!Enabled)
            {
                return;
            }
            
            SetTurnedOnEnabled(true);
        }

        [Category("Debug Functions")]
        [Verb]
        public void TurnOff()
        {
            if (!Enabled)
            {
                return;
            }
            
            SetTurnedOnEnabled(false);
        }

        [Category("Debug Functions")]
        [Verb]
        public void ResetCounters()
        {
            CurrentHitCount = 0;
            CurrentMoveCount = 0;
        }

        /// <summary>
        /// Both handlers are removed before any is added, so repeated turn-ons never subscribe
        /// twice and turning off stops all move counting.
        /// </summary>
        private void SetTurnedOnEnabled(bool isEnabled)
        {
            ResetCounters();
            
            IsTurnedOn = isEnabled;
            ConveyorBeltGameObject.Enabled = isEnabled;
            
            playerMoveObserver.OnPlayerMoveEnded -= StartDecreaseActivity;
            playerMoveObserver.OnPlayerMoveEnded -= DecreaseActivity;

            if (isEnabled)
            {
                InvokeStartDecreaseActivity();
            }
        }

        private void InvokeStartDecreaseActivity()
        {
            // If the player is moving when the fan turns on, that move is not counted. Counting
            // starts only once that move has ended.
            if (playerMoveObserver.IsPlayerMoving)
            {
                playerMoveObserver.OnPlayerMoveEnded += StartDecreaseActivity;
                return;
            }

            StartDecreaseActivity();
        }

        /// <summary>
        /// Replaces the one-shot wait handler with the per-move counter, so each later move end
        /// calls DecreaseActivity.
        /// </summary>
        private void StartDecreaseActivity()
        {
            playerMoveObserver.OnPlayerMoveEnded -= StartDecreaseActivity;
            playerMoveObserver.OnPlayerMoveEnded += DecreaseActivity;
        }
    }
}
