/*
 * Gives the default or colored look to the first keyCount keys of PianoColoredKeys. The
 * parameterless overload colors every key in the list.
 */
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/PianoKeyColoring")]
    public class PianoKeyColoring : Component
    {
        public List<PianoKeyColor> PianoColoredKeys { get; set; }

        public void SwitchToDefaultKey(int keyCount)
        {
            // This touches indices 0 to keyCount-1. Zero or a negative count does nothing. A count
            // above the list size throws ArgumentOutOfRangeException.
            for (int i = 0; i < keyCount; i++)
            {
                PianoColoredKeys[i].SwitchToDefaultKey();
            }
        }

        public void SwitchToColoredKey()
        {
            SwitchToColoredKey(PianoColoredKeys.Count);
        }

        public void SwitchToColoredKey(int keyCount)
        {
            for (int i = 0; i < keyCount; i++)
            {
                PianoColoredKeys[i].SwitchToColoredKey();
            }
        }
    }
}
