/*
 * Converts a world position into coordinates local to a WorldDisplay. It first projects the
 * position to screen space, using the screen render target's size unless a size is passed in, and
 * then maps that screen point through GlobalToLocal. When the projection yields null, the result
 * is null.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Media;

namespace UserInterface.Utils
{
    public static class WorldDisplayExtensions
    {
        public static Vector2? WorldToScreenLocal(this WorldDisplay display, Vector3 displayWorldPosition)
        {
            var screenSize = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
            return display.WorldToScreenLocal(displayWorldPosition, screenSize);
        }

        public static Vector2? WorldToScreenLocal(this WorldDisplay display, Vector3 displayWorldPosition, Vector2 screenSize)
        {
            Vector2? localPosition = null;
            var screenPosition = display.WorldToScreen(displayWorldPosition, screenSize);

            if (screenPosition != null)
            {
                var sanitizedPosition = display.GlobalToLocal(screenPosition.Value);
                localPosition = sanitizedPosition;
            }

            return localPosition;
        }
    }
}
