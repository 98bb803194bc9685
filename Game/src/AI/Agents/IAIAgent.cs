/*
 * Contract for an agent that chooses an action and exposes its weighted candidate actions.
 */
using System.Collections.Generic;

namespace Game.AI.Agents
{
    public interface IAIAgent
    {
        IEnumerable<KeyValuePair<float, IAIAction>> GetActionSpace();
        IAIAction PickAction();
    }
}
