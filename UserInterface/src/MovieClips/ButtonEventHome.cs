/*
 * Event home button that adds no behaviour of its own to UIButton.
 */
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class ButtonEventHome : UIButton // ButtonEventHome
    {
    }
}
