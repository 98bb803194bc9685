// Stand-in for the Ixtarex engine's Material (headless: no shader, parameters kept; native engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public class Material : IDisposable
    {
        static readonly Dictionary<string, MaterialParameter> globalParameters = new Dictionary<string, MaterialParameter>();
        readonly Dictionary<string, MaterialParameter> parameters = new Dictionary<string, MaterialParameter>();

        public class TechniqueModifier
        {
            public TechniqueModifier(string name) { Name = name; }
            public string Name { get; }
            public bool Enabled { get; set; }
        }

        public class TechniqueModifierDictionary : Dictionary<string, TechniqueModifier>
        {
            public new TechniqueModifier this[string name]
            {
                get
                {
                    if (!TryGetValue(name, out var m))
                        Add(name, m = new TechniqueModifier(name));
                    return m;
                }
                set { base[name] = value; }
            }
        }

        public Material() { }
        public Material(string fileName, string technique = "") { FileName = fileName; Technique = technique; Name = System.IO.Path.GetFileNameWithoutExtension(fileName); }

        public IntPtr Handle { get; private set; }
        public string FileName { get; set; } = "";
        public string Name { get; set; } = "";
        public CullMode CullMode { get; set; } = CullMode.Back;
        public BlendMode BlendMode { get; set; }
        public string Technique { get; set; } = "";
        public StencilState Stencil { get; set; }
        public event Action DataChanged;
        public TechniqueModifierDictionary TechniqueModifiers { get; } = new TechniqueModifierDictionary();
        public bool IsDisposed { get; private set; }

        public static Material FromFile(string fileName, string technique = "") => new Material(fileName, technique);
        public static Material FromHandle(IntPtr handle, bool autoRelease = true) => handle == IntPtr.Zero ? null : new Material { Handle = handle };

        public IMaterialParameter GetParameter(string name)
        {
            if (!parameters.TryGetValue(name, out var p))
                parameters.Add(name, p = new MaterialParameter(name));
            return p;
        }

        public IEnumerable<string> GetParameters() => parameters.Keys;

        public static IMaterialParameter GetGlobalParameter(string name)
        {
            lock (globalParameters)
            {
                if (!globalParameters.TryGetValue(name, out var p))
                    globalParameters.Add(name, p = new MaterialParameter(name));
                return p;
            }
        }

        public void SetPropertyValue(string name, object value) => GetParameter(name).SetValue(value);
        public bool HasProperty(string name) => parameters.ContainsKey(name);
        public IEnumerable<string> GetPropertyNames() => parameters.Keys;
        public object GetPropertyValue(string name) => parameters.TryGetValue(name, out var p) ? p.GetValue() : null;

        public void SetTechniqueModifierEnabled(string name, bool enabled) => TechniqueModifiers[name].Enabled = enabled;

        public void CopyFrom(Material other)
        {
            CullMode = other.CullMode;
            BlendMode = other.BlendMode;
            Stencil = other.Stencil;
            foreach (var p in other.parameters)
                GetParameter(p.Key).SetValue(p.Value.GetValue());
            foreach (var t in other.TechniqueModifiers)
                TechniqueModifiers[t.Key].Enabled = t.Value.Enabled;
        }

        public void Dispose() { IsDisposed = true; }
        public override string ToString() => FileName;
    }
}
