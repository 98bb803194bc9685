/*
 * Holds the settings one flower bed reads to release butterflies, and checks them. The validator
 * flags a null LevelEditorData, a null ButterflyEffectData or an empty ButterflySpawnPoints list,
 * and the nested effect data is then checked by its own Validate.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;

namespace Game.Scripts.FlowerBed
{
    public class Data : Component
    {
        public Time ButterflySpawnInterval { get; set; }
        public LevelEditorData LevelEditorData { get; set; }
        public List<GameObject> ButterflySpawnPoints { get; set; }
        public ButterflyEffectData ButterflyEffectData { get; set; }

        [Verb]
        public bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = "FlowerBed.Data",
                ValidateTargets = CreateValidateTargets()
            };
            var valid = validator.ValidateAndLogAssert();
            // Runs even when the first check failed, so both sets of asserts get logged. A null
            // ButterflyEffectData counts as invalid.
            var butterflyEffectDataValid = ButterflyEffectData?.Validate() ?? false;
            return valid && butterflyEffectDataValid;
        }

        private IEnumerable<ValidateTarget> CreateValidateTargets() => new ValidateTarget[]
        {
            new NullValidateTarget { Target = LevelEditorData, TargetName = "LevelEditorData" },
            new NullValidateTarget { Target = ButterflyEffectData, TargetName = "ButterflyEffectData" },
            new EmptyCollectionValidateTarget { Target = ButterflySpawnPoints, TargetName = "ButterflySpawnPoints" }
        };
    }
}
