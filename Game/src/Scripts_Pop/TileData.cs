/*
 * Component holding a tile's selection, hint and skill-area indicator objects, plus a hint fade
 * time limited to 0–5 by its range attribute.
 */
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts_Pop
{
    public class TileData : Component, IFastAccess
    {
        [RangeAttribute(0, 5)]
        public float HintFadeTime {get; set;} = 1f;
        public GameObject SelectionIndicator {get;set;}
        public GameObject HintIndicator {get;set;}
        public GameObject SkillAreaIndicator {get;set;}
    }
    
}
