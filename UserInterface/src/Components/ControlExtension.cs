/*
 * Greys out an inactive control by setting its saturation to 0 and turns off mouse input for it
 * and its children; active restores both.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Filters;

namespace UserInterface.Components
{
    public static class ControlExtension
    {
        public static void SetActive(this Control control, bool active)
        {
            Colorize.SetSaturation(control, active ? 1f : 0f);
            control.MouseEnabled = control.MouseChildren = active;
        }
    }
}
