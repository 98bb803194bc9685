/*
 * Pairs an error message with the block it concerns. ConnectionError also records the connection.
 */
namespace Ixtarex.Sequences
{
    public class SequenceError
    {
        public string Error { get; private set; }
        public Block Block { get; private set; }

        public SequenceError(Block block, string error)
        {
            Error = error;
            Block = block;
        }
    }

    public class ConnectionError : SequenceError
    {
        public Connection Connection { get; private set; }

        /// <summary>
        /// The block is read from connection.Block, so connection must not be null.
        /// </summary>
        public ConnectionError(Connection connection, string error)
            : base(connection.Block, error)
        {
            Connection = connection;
        }
    }
}
