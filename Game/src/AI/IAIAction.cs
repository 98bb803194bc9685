/*
 * A single executable move that an agent can choose and then run through DoAction.
 */
namespace Game.AI
{
    public interface IAIAction
    {
        void DoAction();
    }
}
