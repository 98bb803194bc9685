/*
 * UITextField subclass that adds no members or behaviour of its own.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class IngameHUDTextRequirement: UITextField
    {
        public IngameHUDTextRequirement()
        {
        }
    }
}
