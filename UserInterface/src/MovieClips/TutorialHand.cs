/*
 * Picks the frame for the tutorial hint from the platform and the input type. On NetMarble,
 * keyboard or mouse input shows the "arrow" frame; every other case shows "hand".
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
	public class TutorialHand : MovieClip
    {
        public TutorialHand()
        {
            // The interaction type is read only once, in the constructor, so a later change of
            // input does not switch the frame.
            InputManager.WCPInteraction interactionType = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.NetMarble)
            {
                if (interactionType == InputManager.WCPInteraction.WCP_Keyboard || interactionType == InputManager.WCPInteraction.WCP_Mouse) //  mouse/keyboard
                {
                    GotoAndStop("arrow");
                }
                else
                {
                    GotoAndStop("hand"); // tactile
                }
            }
            else
            {
                GotoAndStop("hand"); // tactile
            }
        }
    }
}
