// Stand-in for the Ixtarex engine's MaterialComponent (headless: material parameters kept; native engine library absent).
namespace Ixtarex.Engine
{
    public class MaterialComponent : Component
    {
        Material material;
        string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; material = string.IsNullOrEmpty(value) ? null : Material.FromFile(value); }
        }

        public Material Material
        {
            get { return material; }
            set { material = value; fileName = value?.FileName; }
        }

        public CullMode CullMode { get { return Material?.CullMode ?? CullMode.Back; } set { if (Material != null) Material.CullMode = value; } }
        public BlendMode Blend { get { return Material?.BlendMode ?? BlendMode.Normal; } set { if (Material != null) Material.BlendMode = value; } }
        public StencilState Stencil { get { return Material?.Stencil ?? default; } set { if (Material != null) Material.Stencil = value; } }
        public string Technique { get { return Material?.Technique; } set { if (Material != null) Material.Technique = value; } }

        public bool HasProperty(string name) => Material != null && Material.HasProperty(name);
        public System.Collections.Generic.IEnumerable<string> GetPropertyNames() => Material?.GetPropertyNames() ?? System.Linq.Enumerable.Empty<string>();
        public void SetTechniqueModifierEnabled(string name, bool enabled) => Material?.SetTechniqueModifierEnabled(name, enabled);
        public void SetPropertyValue(string name, object value) => Material?.SetPropertyValue(name, value);
        public object GetPropertyValue(string name) => Material?.GetPropertyValue(name);
    }
}
