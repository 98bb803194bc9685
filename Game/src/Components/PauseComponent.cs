/*
 * Freezes and unfreezes gameplay by switching off tracked components and telling custom pausables
 * to pause. On creation it gathers itself, the physics component and every active IPausable.
 * Custom pausables get Pause and Resume calls, while the rest are toggled through Enabled. It then
 * follows the IPausable group so both sets stay current. PauseGame records only the components
 * that were enabled, so ResumeGame turns exactly those back on. Both methods check Paused, so a
 * repeated call does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
namespace Game.Components
{
    [Component("Components/PauseComponent")]
    public class PauseComponent : Component
    {
        public event Action OnPaused;
        public event Action OnResumed;

        /// <summary>
        /// Components toggled through Enabled. Because this component is included, pausing switches
        /// it off too.
        /// </summary>
        private readonly HashSet<Component> pausableComponents = new HashSet<Component>();

        private readonly HashSet<ICustomPausable> customPausableComponents =
           new HashSet<ICustomPausable>();

        /// <summary>
        /// Components that were enabled at the moment of pausing. It is cleared on resume, so a
        /// component that was already off before the pause stays off afterwards.
        /// </summary>
        private readonly List<Component> pausedComponents = new List<Component>();

        public bool Paused { get; private set; } = false;

        /// <summary>
        /// Removes the group handlers added in OnCreate, so the destroyed component no longer
        /// tracks additions or removals.
        /// </summary>
        protected override void OnDestroy()
        {
            var group = World.GetGroup<IPausable>();
            group.ComponentAdded -= OnIPausableComponentAdded;
            group.ComponentRemoved -= OnIPausableComponentRemoved;
        }

        protected override void OnCreate()
        {
            pausableComponents.Add(this);

            pausableComponents.Add(World.GetPhysics());

            foreach (var c in World.EnumerateActiveComponents<IPausable>())
            {
                // ICustomPausable implementations go only into the custom set and are never
                // toggled through Enabled.
                if (c is ICustomPausable customPausable)
                {
                    customPausableComponents.Add(customPausable);
                }
                else
                {
                    pausableComponents.Add((Component)c);
                }
            }

            // Subscribing after the first scan covers IPausable components that are added or
            // removed later.
            var group = World.GetGroup<IPausable>();
            group.ComponentAdded += OnIPausableComponentAdded;
            group.ComponentRemoved += OnIPausableComponentRemoved;
        }

        private void OnIPausableComponentAdded(Component pausableComponent, ComponentGroup group)
        {
            if (pausableComponent is ICustomPausable customPausable)
            {
                customPausableComponents.Add(customPausable);
            }
            else
            {
                pausableComponents.Add(pausableComponent);
            }
        }

        private void OnIPausableComponentRemoved(Component pausableComponent, ComponentGroup group)
        {
            if (pausableComponent is ICustomPausable customPausable)
            {
                customPausableComponents.Remove(customPausable);
            }
            else
            {
                pausableComponents.Remove(pausableComponent);
            }
        }

        public void PauseGame()
        {
            if (!Paused)
            {
                // For example, if A is enabled and B is disabled, only A is recorded, so
                // ResumeGame turns A back on and leaves B off.
                pausedComponents.AddRange(pausableComponents.Where(c => c.Enabled));
                pausedComponents.ForEach(c => c.Enabled = false);
                customPausableComponents.ForEach(p => p.Pause());
                Enabled = false;
                Paused = true;
                OnPaused?.Invoke();
            }
        }

 
        public void ResumeGame()
        {
            if (Paused)
            {
                pausedComponents.ForEach(c => c.Enabled = true);
                pausedComponents.Clear();
                customPausableComponents.ForEach(p => p.Resume());
                Enabled = true;
                Paused = false;
                OnResumed?.Invoke();
            }
        }
    }
}
