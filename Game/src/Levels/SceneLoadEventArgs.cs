using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Scripts.Events;

namespace Game.Levels
{
    /// <summary>
    /// Lets subscribers inject tasks into the scene loading process.
    /// <see cref="SceneLoadEventArgs.Reactions"/>
    /// </summary>
    public class SceneLoadEventArgs : ReactEventArgs
    {
        public LevelInfo LevelInfo { get; }

        /// <summary>
        /// Reactions is the shared list that subscribers add their tasks to. The loader awaits them
        /// all before it moves on.
        /// </summary>
        public SceneLoadEventArgs(LevelInfo levelInfo, ICollection<Task> reactions = null)
            : base(reactions)
        {
            LevelInfo = levelInfo;
        }
    }
}
