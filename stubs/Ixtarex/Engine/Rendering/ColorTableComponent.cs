// Stand-in for the Ixtarex engine's ColorTableComponent (native engine library absent).
namespace Ixtarex.Engine
{
    public class ColorTableComponent : Component
    {
        string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; Texture = string.IsNullOrEmpty(value) ? null : Texture.FromFile(value); }
        }

        public Texture Texture { get; set; }
        public float Amount { get; set; } = 1f;
    }
}
