/*
 * The kinds a block can be: none, event, action, value or state.
 */
namespace Ixtarex.Sequences
{
    public enum BlockType
    {
        None,
        Event,
        Action,
        Value,
        State
    }
}
