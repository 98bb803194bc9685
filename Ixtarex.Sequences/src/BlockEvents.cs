/*
 * Delegate signatures for handlers of block events and of connection events.
 */
namespace Ixtarex.Sequences
{
    public delegate void BlockEventHandler(object sender, BlockEventArgs e);

    public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);

}
