using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// The button for opening the settings dialog (gear).
    /// </summary>
    public class ButtonSettings : UserInterface.Components.UIButton
    {
        [FastAccess] public MovieClip icon;

        public void SetOnlineStatus(bool isOnline)
        {
            // Tweens the icon's first child over 100 to f = 0 when online or 23 when offline.
            Tween.To(icon.GetChildAt(0), 100f, new { f = isOnline ? 0f : 23f });
        }
    }
}
