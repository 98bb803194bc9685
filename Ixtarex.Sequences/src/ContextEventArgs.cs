/*
 * Delegate signature for handlers that receive a context event argument.
 */
namespace Ixtarex.Sequences
{
    public delegate void ContextEventHandler(object sender, ContextEventArg e);
}
