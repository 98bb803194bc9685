/*
 * Collects option key/value pairs from registered providers and passes each one to registered
 * appliers. OnCreate applies every provider's options to all appliers. An applier added after that
 * immediately receives all current options. A provider added later is not pushed to anyone until
 * another applier arrives.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    [DependsOn(typeof(SystemLoader))]
    [DependsOn(typeof(GameDefinitionSystem))]
    public class PerformanceOptionSystem : ISystem
    {
        List<IPerformanceOptionProvider> providers = new List<IPerformanceOptionProvider>();
        List<IPerformanceOptionApplier> appliers = new List<IPerformanceOptionApplier>();
        bool created = false;

        [Util.Preserve]
        public PerformanceOptionSystem()
        {}

        public void AddProvider(IPerformanceOptionProvider provider)
        {
            this.providers.Add(provider);
        }

        public void RemoveProvider(IPerformanceOptionProvider provider)
        {
            providers.Remove(provider);
        }
        
        public void AddApplier(IPerformanceOptionApplier applier)
        {
            appliers.Add(applier);
            if (created)
            {
                Apply(new List<IPerformanceOptionApplier>() { applier });
            }
        }

        public void RemoveApplier(IPerformanceOptionApplier applier)
        {
            appliers.Remove(applier);
        }

        private void ApplyPerformanceOption(string option, object value, IEnumerable<IPerformanceOptionApplier> applierList)
        {
            foreach(IPerformanceOptionApplier applier in applierList)
            {
                // The first applier that returns true claims the option, and the rest are skipped;
                // an option that no applier accepts is silently dropped.
                if (applier.ApplyPerformanceOption(option, value))
                {
                    return;
                }
            }
        }

        private void Apply(IEnumerable<IPerformanceOptionApplier> applierList)
        {
            // Options are walked provider by provider in list order, so a key given by two
            // providers is applied twice and the later value lands last.
            foreach (KeyValuePair<string,object> entry in providers.SelectMany(x => x.Options))
            {
                ApplyPerformanceOption(entry.Key, entry.Value, applierList);
            }
        }

        void ISystem.OnCreate()
        {
            created = true;

            Apply(appliers);
        }

        void ISystem.OnUpdate(double dt)
        {
        }

        void ISystem.OnDestroy()
        {}
    }
}
