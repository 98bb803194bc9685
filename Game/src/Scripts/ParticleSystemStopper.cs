/*
 * Turns off particle births on the object's particle systems, then watches each frame until every
 * one of them is empty. At that point it turns births back on, raises OnStopped, and either
 * destroys the whole object or removes only itself, depending on DestroyOnStop. An object with no
 * particle systems stops on its first update.
 */
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts
{
    [Component("Scripts/ParticleSystemStopper")]
    public class ParticleSystemStopper : Component
    {
        public bool DestroyOnStop { get; set; } = false;

        private List<ParticleSystemComponent> particleSystems;
        private List<ParticleSystemComponent> runningParticleSystems;

        public event EventHandler OnStopped;

        public override void OnStart()
        {
            particleSystems = GameObject.AllComponents.OfType<ParticleSystemComponent>().ToList();
            particleSystems.ForEach(ps => ps.BirthEnabled = false);
            SetBirthsEnabled(false);

            // Both fields start as the same list. OnUpdate later swaps in a new filtered list, so
            // particleSystems keeps every system for re-enabling.
            runningParticleSystems = particleSystems;
        }

        public override void OnUpdate()
        {
            // A system dropped here is never checked again, even if it later holds particles.
            runningParticleSystems = runningParticleSystems.Where(IsRunningParticleSystem).ToList();
            if (runningParticleSystems.None())
            {
                Stopped();
            }
        }

        private bool IsRunningParticleSystem(ParticleSystemComponent particleSystem) => particleSystem.ParticlesCount > 0;

        private void Stopped()
        {
            // Restores births on every system found at start, including those dropped earlier.
            SetBirthsEnabled(true);
            OnStopped?.Invoke(this, EventArgs.Empty);
            if (DestroyOnStop)
            {
                GameObject.Destroy();
            }
            else
            {
                GameObject.RemoveComponent(this);
            }
        }

        private void SetBirthsEnabled(bool enabled)
        {
            particleSystems.ForEach(ps => ps.BirthEnabled = enabled);
        }
    }
}
