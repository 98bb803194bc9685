/*
 * UITextField subclass for a booster slot amount that adds an iconInfinity movie clip reference
 * and nothing else.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using UserInterface.Utils;
using Manhattan;
using Game.Boosters;
using Game.Tutorials;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class BoosterSlotAmount : UITextField
    {
        public MovieClip iconInfinity;
    }
}
