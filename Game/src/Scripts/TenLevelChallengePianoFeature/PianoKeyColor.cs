/*
 * Switches a key between its default and colored look by enabling one of two objects. Each switch
 * disables the outgoing object before it enables the other.
 */
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/PianoKeyColor")]
    public class PianoKeyColor : Component
    {
        public GameObject DefaultKey { get; set; }
        public GameObject ColoredKey { get; set; }

        [Verb]
        public void SwitchToDefaultKey()
        {
            ColoredKey.Enabled = false;
            DefaultKey.Enabled = true;
        }
        
        [Verb]
        public void SwitchToColoredKey()
        {
            DefaultKey.Enabled = false;
            ColoredKey.Enabled = true;
        }
    }
}
