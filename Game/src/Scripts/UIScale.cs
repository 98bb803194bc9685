/*
 * Component that stores a single float scale value for UI.
 */
using Ixtarex.Engine;

namespace Game.Scripts
{
    [Component("Scripts/UIScale", false)]
    public class UIScale : Component
    {
        public float Scale { get; set; }
    }
}
