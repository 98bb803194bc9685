/*
 * Abstract base for social event buttons: a UIButton with a timer child and an AllowVisible flag
 * whose get and set each subclass must supply.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Animation;
using Game.Characters;
using Ixtarex.Engine.UI.Flash.Display;
using Game;
using Game.Characters.Animators;
using Game.CharacterSkills;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts;
using Game.LevelEnd;
using Game.Tracking;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components;
using Game.DataTables;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine;
using UserInterface.Components;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [FastAccessClass]
    public abstract class SocialEventButtonBase : UIButton
    {
        public UITimer timer;

        /// <summary>
        /// There is no default here, so each subclass decides how the flag is stored and what
        /// setting it does.
        /// </summary>
        public abstract bool AllowVisible { get; set; }
    }
}
