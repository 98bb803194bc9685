// Stand-in for the Ixtarex engine's template context (engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Templates
{
    public class TemplateContext
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<object> instances = new List<object>();

        public TemplateContext(bool ownerSide = false)
        {
            OwnerSide = ownerSide;
        }

        public bool OwnerSide { get; }

        public object ExternalReferenceRoot { get; set; }

        public object this[string key]
        {
            get { return values.TryGetValue(key, out var value) ? value : null; }
            set { values[key] = value; }
        }

        public bool Is(string key) => this[key] is bool b && b;

        // The innermost instance being built or applied; the engine pushes the owner of a component here.
        public object CurrentInstance => instances.Count > 0 ? instances[instances.Count - 1] : null;

        public IEnumerable<object> Instances => instances;

        public void PushInstance(object instance) => instances.Add(instance);

        public void PopInstance() => instances.RemoveAt(instances.Count - 1);

        public ITemplateConverter GetConverter(object instance) => TemplateActivator.GetConverter(instance);

        public ITemplateConverter GetConverter(Type type, TNode node) => TemplateActivator.GetConverter(type, node);
    }
}
