/*
 * Subclass of ChestContentTooltipBubble that adds no behaviour. It passes the reward list, X and Y
 * (both defaulting to zero) unchanged to the base constructor.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Utils;
using Game.Rewards;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class ChestContentTooltipBubbleRight : ChestContentTooltipBubble
    {
        public ChestContentTooltipBubbleRight(List<QuantifiedReward> quantifiedRewards , float X = 0 , float Y = 0) 
            : base(quantifiedRewards , X , Y) { }
    }
}
