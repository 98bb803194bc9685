/*
 * Global component that tracks registered cooldowns and, on each update, ends and drops those
 * whose server end time has passed. Register hands back a handle that removes the cooldown early
 * when disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Game.Components;
using Ixtarex.Engine;

namespace Game.Cooldowns
{
    [ComponentSystem(ComponentSystemCreationMode.SpawnInGlobalScene)]
    public class CooldownManager : Component
    {
        private readonly HashSet<Cooldown> cooldowns = new HashSet<Cooldown>();

        private TimeManager TimeManager => World.GetGlobalComponent<TimeManager>();

        public override void OnUpdate()
        {
            // Iterates a copy because UpdateCooldown removes entries, which would break
            // enumeration of the set itself.
            cooldowns.ToList().ForEach(UpdateCooldown);
        }

        public IDisposable Register(Cooldown cooldown)
        {
            var registration = Disposable.Empty;

            // A cooldown already in the set yields Disposable.Empty, so only the first
            // registration's handle removes it.
            if (cooldowns.Add(cooldown))
            {
                registration = Disposable.Create(() => Unregister(cooldown));
            }

            return registration;
        }

        private void Unregister(Cooldown cooldown)
        {
            cooldowns.Remove(cooldown);
        }

        private void UpdateCooldown(Cooldown cooldown)
        {
            if (IsCooldownExpired(cooldown))
            {
                cooldown.End();
                Unregister(cooldown);
            }
        }

        /// <summary>
        /// A cooldown counts as expired once its remaining server time is zero or negative; End is
        /// called before it is removed.
        /// </summary>
        private bool IsCooldownExpired(Cooldown cooldown) => TimeManager.GetRemainingServerTime(cooldown.EndTime) <= TimeSpan.Zero;
    }
}
