/*
 * Base for transitions that hold typed settings and split their work into separate Init and Start
 * steps.
 */
using Ixtarex.Engine;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    public abstract class Transitioning<SettingsT> : Component
    {
        public SettingsT Settings { get; set; }

        public abstract void Init();
        public abstract void Start();
    }
}
