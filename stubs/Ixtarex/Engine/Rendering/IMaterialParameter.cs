// Stand-in for the Ixtarex engine's IMaterialParameter (native engine library absent).
using System;

namespace Ixtarex.Engine
{
    public interface IMaterialParameter
    {
        string Name { get; }
        object Value { get; set; }
        object GetValue();
        void SetValue(object value);
        void SetValueTexture(IntPtr textureHandle);
        void SetTexture(string fileName, TextureWrap.Modes wrapMode);
    }

    // Headless material parameter: keeps the value that was set.
    public class MaterialParameter : IMaterialParameter
    {
        object value;

        public MaterialParameter(string name) { Name = name; }

        public string Name { get; }
        public object Value { get { return value; } set { this.value = value; } }
        public object GetValue() => value;
        public void SetValue(object value) { this.value = value; }
        public void SetValueTexture(IntPtr textureHandle) { value = textureHandle; }
        public void SetTexture(string fileName, TextureWrap.Modes wrapMode) { value = Texture.FromFile(fileName); }
        public override string ToString() => $"{Name} = {value}";
    }
}
