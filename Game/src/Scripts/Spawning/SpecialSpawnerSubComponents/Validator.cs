/*
 * Checks that a special spawner's sub-components are wired up by running the shared validator over
 * six null checks on its mesh controller, animation controller and observer, and returns the
 * result. The log file name is fixed once at construction, while each Validate call builds a fresh
 * validator and target list, so it always reads the spawner's current references.
 */
using System.Collections.Generic;

namespace Game.Scripts.Spawning.SpecialSpawnerSubComponents
{
    public class Validator
    {
        readonly SpecialSpawner specialSpawner = null;
        readonly string logFileName = null;
        /// <summary>
        /// Reads specialSpawner.GameObject.Name here, so the spawner and its GameObject must be
        /// non-null when the validator is built.
        /// </summary>
        public Validator(SpecialSpawner specialSpawner)
        {
            this.specialSpawner = specialSpawner;
            // The name is joined to the suffix with no separator.
            logFileName = specialSpawner.GameObject.Name + "specialSpawner";
        }
        public bool Validate()
        {
            Scripts.Validator validator = new Scripts.Validator()
            {
                FileName = logFileName,
                ValidateTargets = CreateValidateTargets()
            };

            return validator.ValidateAndLogAssert();
        }
        private IEnumerable<ValidateTarget> CreateValidateTargets()
        {
            // Each null target is reported with its name; the Validate result is false when any
            // check fails.
            return new List<ValidateTarget>
            {
                new NullValidateTarget()
                {
                    // The null-conditional makes a missing MeshController count as a null target
                    // rather than throw. nameof gives only the last member name, so this entry and
                    // the Observer one both log "SpawningPoint".
                    Target = specialSpawner.MeshController?.SpawningPoint,
                    TargetName = nameof(specialSpawner.MeshController.SpawningPoint)
                },
                new NullValidateTarget()
                {
                    Target = specialSpawner.MeshController?.LabelTile,
                    TargetName = nameof(specialSpawner.MeshController.LabelTile)
                },
                new NullValidateTarget()
                {
                    Target = specialSpawner.MeshController?.RotateMesh,
                    TargetName = nameof(specialSpawner.MeshController.RotateMesh)
                },
                new NullValidateTarget()
                {
                    Target = specialSpawner.MeshController?.IconMesh,
                    TargetName = nameof(specialSpawner.MeshController.IconMesh)
                },
                new NullValidateTarget()
                {
                    Target = specialSpawner.AnimationController?.Animator,
                    TargetName = nameof(specialSpawner.AnimationController.Animator)
                },
                new NullValidateTarget()
                {
                    Target = specialSpawner.Observer?.SpawningPoint,
                    TargetName = nameof(specialSpawner.Observer.SpawningPoint)
                },
            };
        }
    }
}
