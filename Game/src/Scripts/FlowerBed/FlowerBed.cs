/*
 * Turns a hit on the flower bed into a burst of butterfly effects. Hit and the editor verb both go
 * through StartAllButterflyEffects, which validates the component and its Data and then schedules
 * one delayed start per butterfly on this GameObject. Each start builds a new effect from the
 * object returned by cloning the shared effect data, sets a random spawn point as its creator, and
 * calls Init before Start.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.FlowerBed
{
    [Component("Scripts/FlowerBed")]
    public class FlowerBed : Component, IHittable
    {
        public Data Data { get; set; }
        #region Public Methods

        public void Hit(ClusterProviderType clusterProviderType)
        {
            StartAllButterflyEffects();
        }

        [Verb]
        public void StartAllButterflyEffects()
        {
            if (!Validate())
            {
                return;
            }
            int butterfliesCount = Data.LevelEditorData.ButterfliesCount;
            // Delays are spaced by the interval starting from zero. With an interval of 0.5 s and
            // a count of 3, starts come at 0, 0.5 and 1.0 s. A count of zero or less schedules
            // nothing.
            for (int i = 0; i < butterfliesCount; i++)
            {
                Time delay = Data.ButterflySpawnInterval * i;
                ScheduleStartOneButterflyEffect(delay);
            }
        }

        #endregion

        #region Validation

        [Verb]
        public bool Validate()
        {
            Validator validator = CreateValidator();
            var valid = validator.ValidateAndLogAssert();
            // Evaluated whether or not the null check passed, so Data's own asserts are logged
            // too. A null Data yields false.
            var dataValid = Data?.Validate() ?? false;
            return valid && dataValid;
        }

        private Validator CreateValidator()
        {
            return new Validator
            {
                FileName = "FlowerBed",
                ValidateTargets = new ValidateTarget[] {
                    new NullValidateTarget { Target = Data, TargetName = "Data" }
                }
            };
        }

        #endregion

        #region Private Methods

        private void ScheduleStartOneButterflyEffect(Time delay)
        {
            DelayedAction.AddComponent(GameObject, delay, StartButterflyEffect, false);
        }

        private void StartButterflyEffect()
        {
            ButterflyEffectData butterflyEffectData = CreateButterflyEffectData();
            ButterflyEffect butterflyEffect = new ButterflyEffect
            {
                Data = butterflyEffectData
            };
            butterflyEffect.Init();
            butterflyEffect.Start();
        }

        private ButterflyEffectData CreateButterflyEffectData()
        {
            ButterflyEffectData originalButterflyEffectData = Data.ButterflyEffectData;
            ButterflyEffectData copy = originalButterflyEffectData.Clone();
            GameObject randomSpawnPoint = Data.ButterflySpawnPoints.RandomElement();
            // The spawn point is assigned to the object returned by Clone, not to the reference
            // held in Data.ButterflyEffectData.
            copy.CreatorGameObject = randomSpawnPoint;
            return copy;
        }

        #endregion
    }
}
