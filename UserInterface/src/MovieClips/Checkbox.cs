/*
 * Declares an empty subclass of the engine's CheckBox control: it adds no members, so all of its
 * behavior comes from the base class.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Controls;

using Game.Utils;
using UserInterface.Components;
using Game.DataTables;
using Game.Scripts.Quests;

namespace UserInterface.MovieClips
{
    public class Checkbox : Ixtarex.Engine.UI.Controls.CheckBox
    {
    }
}
