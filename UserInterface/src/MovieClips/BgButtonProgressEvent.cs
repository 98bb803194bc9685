/*
 * An empty text-field subclass marked with Aspect; its constructor does nothing.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    [Aspect]
    public class BgButtonProgressEvent : UITextField
    {
        public BgButtonProgressEvent()
        {
        }
    }
}
