using Ixtarex.Engine;
using Ixtarex.CaptainPlanet.Platforms.Unity;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Scenes;
using Ixtarex.Engine.UI.Animation;
using Network;
using Ixtarex.Engine.UI.Layout;
using UnityEngine;
using Ixtarex.CaptainPlanet.Platforms.StandAlone;
using Ixtarex.Engine.Platforms;
using Ixtarex.Engine.UI.Controls;

using Game.Meta;
using Game.Utils;
using UserInterface.Components;
using Game.DataTables;
using Game.Scripts.Quests;
using Ixtarex.Engine.Utils;

namespace UserInterface.MovieClips
{
    /// <summary>
    /// Project checkbox type; adds nothing to the engine CheckBox.
    /// </summary>
    public class Checkbox : Ixtarex.Engine.UI.Controls.CheckBox
    {
    }
}
