/*
 * Delegate signature for handlers of triggered events, with a sender and event arguments.
 */
namespace Ixtarex.Sequences
{
    public delegate void EventTriggeredEventHandler(object sender, EventTriggeredEventArgs e);

}
