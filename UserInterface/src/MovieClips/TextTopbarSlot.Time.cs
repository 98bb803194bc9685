/*
 * Subclass of UITextField with an empty constructor and no added behaviour.
 */
using Ixtarex.Aspects;
using Game;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    [FastAccessProvider]
    public class TextTopbarSlotTime : UITextField
    {
        public TextTopbarSlotTime()
        {
        }
    }
}
