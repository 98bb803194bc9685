/*
 * Holds two lists of animation clip names, one for key-down and one for key-up, both indexed by
 * piano key position.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component(menuPath: "Scripts/TenLevelChallenge/PianoClipNames")]
    public class PianoClipNames : Component, IFastAccess
    {
        public List<string> KeyDownClipNames { get; set; }
        public List<string> KeyUpClipNames { get; set; }
    }
}
