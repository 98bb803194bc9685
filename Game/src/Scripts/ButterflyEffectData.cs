/*
 * Holds the parameters for one butterfly effect, with defaults of 0.2 s delay and 0.5 s flight.
 * Validate checks only that CreatorGameObject and Priorities are not null. Clone copies each
 * property by assignment, so the clone shares the same Priorities list and creator object.
 */
using System.Collections.Generic;
using Game.DataTables.Skills;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class ButterflyEffectData
    {
        public GameObject CreatorGameObject { get; set; }
        public Time Delay { get; set; } = Time.FromSeconds(0.2f);
        public Time Duration { get; set; } = Time.FromSeconds(0.5f);
        /// <summary>
        /// Validate does not check this property.
        /// </summary>
        public string FlyerTemplateFileName { get; set; }
        public List<SeekerSkillData.TargetChance> Priorities { get; set; }

        public bool Validate() =>
            new Validator
            {
                FileName = nameof(ButterflyEffectData),
                ValidateTargets = new[]
                {
                    new NullValidateTarget { Target = CreatorGameObject, TargetName = nameof(CreatorGameObject)},
                    new NullValidateTarget { Target = Priorities, TargetName = nameof(Priorities)}
                }
            }.ValidateAndLogAssert();

        public ButterflyEffectData Clone() => new ButterflyEffectData
        {
            CreatorGameObject = CreatorGameObject,
            FlyerTemplateFileName = FlyerTemplateFileName,
            Delay = Delay,
            Duration = Duration,
            Priorities = Priorities
        };
    }
}
