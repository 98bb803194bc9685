/*
 * Base behaviour for powerup tiles: delayed effect activation, a timed-tap countdown blink,
 * flashing, and spring links to other powerups. ActivatePowerupFx either runs the effect at once
 * or stores the cluster and a due time, which OnUpdate fires once. Running the effect blocks input
 * until OnStop disposes the scope. ActivateCountdownEffect starts a blink that OnUpdate drives
 * until TimedTapTriggered or OnStop clears it. Spring joints to other powerups are dropped when
 * either side is destroyed, gets a timed tap or is protected, and when a stage transition starts.
 * Subclasses hook in through OnActivatePowerupFx and OnStopPowerup.
 */
using Game.Components;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Scripts.Events;
using Ixtarex.VSS;
using System.ComponentModel;
using Game.Tracking;
using Game.Utils;

namespace Game.Scripts.Powerups
{
    public abstract class Powerup : ClusterProviderBase, IPausable
    {
        [Category("Config")]
        [Description("Delay, before the powerup's effect will be activated.")]
        public Time FxActivationDelay { get; set; } = Time.Zero;

        [Category("Config")]
        public bool Comboable { get; set; } = true;

        public float BlinkEffectTimeScale { get; set; } = 1f;
        public bool IsTimedTapSet { get; private set; } = false;
        public bool IsMerging { get; set; } = false;

        [Description("Length of the powerup countdown. This occurs, when a powerup gets hit by a skill or an other powerup. In case of user tap, the triggering is instantaneous.")]
        public float PowerupCountdownTimerOnHit { get; set; } = 1f;

        /// <summary>
        /// Maps each linked powerup to the joint added on this object, so joints are removed from
        /// this GameObject. Dictionary.Add throws on a duplicate key, so ConnectPowerup fails for a
        /// powerup that is already linked; IsPowerupConnected checks this.
        /// </summary>
        private readonly Dictionary<Powerup, SpringJoint2D> connectedPowerups = new Dictionary<Powerup, SpringJoint2D>();
        /// <summary>
        /// Base blink period in seconds. OnUpdate divides it by 1 plus the countdown progress, so
        /// blinking speeds up as the countdown runs.
        /// </summary>
        private const float countdownBaseRepetationSpeed = 0.5f;
        private bool IsFlashing = false;

        public override ClusterProviderType ProviderType => ClusterProviderType.Powerup;

        public virtual bool AutoMove => true;

        public virtual bool AutoDisableInput => true;

        public string CustomBlinkEffect { get; set; }
        private bool HasCustomFlashing => !string.IsNullOrEmpty(CustomBlinkEffect);

        public bool CanChargeSkill { get; set; } = true;
        /// <summary>
        /// Reports the countdown length last passed to ActivateCountdownEffect.
        /// </summary>
        public Time TimedTapDelay => Time.FromSeconds(totalCountdownTime);
        public bool ShouldBeComboableAfterTimedTapCancel { get; private set; }

        /// <summary>
        /// A pending delayed activation, set only when FxActivationDelay is positive and cleared
        /// once OnUpdate fires it.
        /// </summary>
        Time? activateAt = null;
        Cluster activateCluster = null;
        protected Tile Tile { get; private set; }

        InputBlockScope inputBlock = null;
        string baseClipName;

        float countdownTimer = 0f;
        float totalCountdownTime = 0f;

        public Vector3 PowerupBaseScale { get; set; }

        public bool IsPowerupConnected(Powerup other)
        {
            return connectedPowerups.ContainsKey(other);
        }

        public void ConnectPowerup(Powerup other)
        {
            connectedPowerups.Add(other, SetupSpringJoint(other.GameObject.GetComponent<RigidBody2D>()));
        }

        public void DisconnectPowerup(Powerup other, SpringJoint2D spring)
        {
            connectedPowerups.Remove(other);

            GameObject.RemoveComponent(spring);
        }    

        public SpringJoint2D SetupSpringJoint(RigidBody2D target)
        {
            SpringJoint2D springJoint = GameObject.AddComponent<SpringJoint2D>();

            springJoint.EnableCollision = true;
            springJoint.Distance = 7.5f;
            springJoint.DampingRatio = 10f;
            springJoint.Frequency = 60f;
            springJoint.ConnectedBody = target;

            return springJoint;
        }

        protected override void OnCreate()
        {
            Tile = GetComponent<Tile>();
            PowerupBaseScale = Tile.MeshObj?.LocalScale ?? Vector3.One;
            // Keeps the configured Comboable value so ResetComboable can restore it after
            // Comboable has been changed.
            ShouldBeComboableAfterTimedTapCancel = Comboable;
        }

        public override void OnStart()
        {
            IsMerging = false;
            
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            // Removed again in OnStop. Because OnStop is sealed, this removal always runs;
            // subclasses clean up in OnStopPowerup instead.
            eventManager.OnStageTransitionStarted += StageTransitionStarted;
        }

        /// <summary>
        /// Clears the countdown and flashing visuals before the subclass hook runs, then releases
        /// any input block taken when the effect ran.
        /// </summary>
        public sealed override void OnStop()
        {
            IsTimedTapSet = false;
            countdownTimer = 0f;
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnStageTransitionStarted -= StageTransitionStarted;

            StopFlashing();

            OnStopPowerup();

            inputBlock?.Dispose();
            inputBlock = null;

            base.OnStop();
        }

        void StageTransitionStarted(Stage obj)
        {
            ClearConnectedPowerUps();
        }

        public virtual void Init(Cluster baseCluster)
        {
            IsTimedTapSet = false;
            countdownTimer = 0f;
        }

        public override void OnUpdate()
        {
            // Handle connected powerups
            if (connectedPowerups.Any())
            {
                //either the tile got new form -> get rid of connections
                if(IsTimedTapSet || Tile.IsProtected)
                {
                    // A timed tap or protection on this tile ends all its links at once.
                    ClearConnectedPowerUps();
                }
                else
                {
                    //or some tile got destroyed
                    foreach (var connection in connectedPowerups.Where((pair) => pair.Key.Destroyed || pair.Key.IsTimedTapSet || pair.Key.Tile.IsProtected).ToList())
                    {
                        DisconnectPowerup(connection.Key, connection.Value);
                    }
                }
            }

            if (activateAt != null && World.TotalTime >= activateAt.Value)
            {
                ActivateFxImplementation(activateCluster);

                activateAt = null;
                activateCluster = null;
            }

            // Once the mesh is destroyed, no blink values are written.
            if (Tile?.MeshObj?.Destroyed == true)
                return;

            if (HasCustomFlashing == false)
            {
                if (IsTimedTapSet)
                {
                    countdownTimer += World.DeltaTime.Seconds;

                    float countdownProgress = countdownTimer / totalCountdownTime;

                    // With a total of 1 s and the timer at 0.25, countdownProgress is 0.25 and the
                    // period is 0.5/1.25 = 0.4. That gives 0.25 % 0.4 = 0.25, divided by 0.5 =
                    // 0.5, which the zigzag turns into its peak of 1.
                    float progress = (countdownTimer % (countdownBaseRepetationSpeed / (1 + countdownProgress))) / countdownBaseRepetationSpeed;

                    SetPowerupCountdownEffectValue(progress);
                }
                else if (IsFlashing)
                {
                    // Using total time makes the flash repeat once per second.
                    SetPowerupCountdownEffectValue(World.TotalTime.Seconds);
                }
            }
        }

        public void ClearConnectedPowerUps()
        {
            connectedPowerups.Values.ForEach((otherRb) => GameObject.RemoveComponent(otherRb));
            connectedPowerups.Clear();
        }

        public void ActivatePowerupFx(Cluster cluster)
        {
            // Tracking is skipped for tiles created by a disco ball.
            if (Tile.GeneratedByDiscoBall == false)
            {
                World.GetGlobalComponent<OneLinerTracking>().TriggerTile(GameObject);
            }

            // A zero or negative delay runs the effect in the same call.
            if (FxActivationDelay <= Time.Zero)
            {
                ActivateFxImplementation(cluster);
            }
            else
            {
                activateAt = World.TotalTime + FxActivationDelay;
                activateCluster = cluster;
            }

            // Raised when the powerup is triggered, even if its effect is still waiting on
            // FxActivationDelay.
            World.GetGlobalComponent<EventManager>().OnPowerUpTriggered?.Invoke(Tile);
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            float dist = Vector3.Distance(GameObject.WorldPosition, tile.GameObject.WorldPosition);
            // Includes FxActivationDelay so tiles wait for a delayed effect. With a 0.2 s delay
            // and a tile 2 units away, the delay is InitialDelay + 0.2 s + 2 × ClusterDelay.
            return InitialDelay + FxActivationDelay + dist * ClusterDelay * 1f;
        }

        public override EndingAction GetActionOnEnd(Tile tile)
        {
            return EndingAction.Collect;
        }

        public void ActivateCountdownEffect(float countdownTime)
        {
            SetFadeToColorEnabled(true);
            IsTimedTapSet = true;
            countdownTimer = 0;
            totalCountdownTime = countdownTime;

            if(HasCustomFlashing == true)
            {
                EmbeddedAnimatorComponent meshAnim = Tile.MeshObj.AllComponents.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();
                // Saves the current clip so TimedTapTriggered can put it back.
                baseClipName = meshAnim.CurrentClipName;
                meshAnim.CurrentClipName = CustomBlinkEffect;
                meshAnim.TimeScale = BlinkEffectTimeScale;             
            }
        }

        public void ResetComboable()
        {
            Comboable = ShouldBeComboableAfterTimedTapCancel;
        }

        public void TimedTapTriggered()
        {
            // Does nothing unless a countdown is running. It resets the blink to its rest state,
            // so the red tint clears and the scale returns to base.
            if (IsTimedTapSet)
            {
                IsTimedTapSet = false;
                SetPowerupCountdownEffectValue(0);
                
                if(HasCustomFlashing == true)
                {
                    EmbeddedAnimatorComponent meshAnim = Tile.MeshObj.AllComponents.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();
                    meshAnim.CurrentClipName = baseClipName;
                }
            }
        }

        public void StartFlashing()
        {
            IsFlashing = true;
            SetFadeToColorEnabled(true);
        }

        public void StopFlashing()
        {
            IsFlashing = false;
            SetPowerupCountdownEffectValue(0);
            SetFadeToColorEnabled(false);
        }

        protected virtual void OnActivatePowerupFx(Cluster cluster)
        {
        }

        protected virtual void OnStopPowerup()
        {

        }

        private void ActivateFxImplementation(Cluster cluster)
        {
            if(AutoDisableInput)
            {
                // The scope is kept until OnStop disposes it.
                inputBlock = World.GetGlobalComponent<InputHandler>().BlockInput("Powerup");
            }
            
            OnActivatePowerupFx(cluster);
        }

        private void SetPowerupCountdownEffectValue(float progress)
        {
            // Making progress in a 2 x 0-1 zigzag pattern
            progress = progress % 1;
            // 0.25 maps to 0.5, 0.5 maps to 1, and 0.75 maps back to 0.5.
            if (progress <= 0.5f)
            {
                progress = progress * 2;
            }
            else 
            {
                progress = 1f - (progress - 0.5f) * 2;
            }

            if (Tile.MeshObj != null)
            {
                // At the peak the red alpha is 1/1.2 ≈ 0.83 and the mesh is 1.25 times its base
                // scale.
                Tile.MeshObj.SetFadeToColorShaderParam(Ixtarex.Engine.Color.Red.WithA((progress) / 1.2f));
                Tile.MeshObj.LocalScale = PowerupBaseScale * (1 + progress / 4);
            }
        }

        private void SetFadeToColorEnabled(bool enabled)
        {
            if(!enabled)
            {
                GameObject.SetFadeToColorEnabled(false);
            }
            else if(Tile?.MeshObj?.Destroyed == false)
            {
                Tile.MeshObj.SetFadeToColorEnabled(true);                
            }
        }
    }
}
