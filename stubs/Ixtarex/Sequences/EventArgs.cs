// Stand-in for the Ixtarex engine's sequence event arguments and delegates (engine library absent).
using System;

namespace Ixtarex.Sequences
{
    public delegate void StateChangedDelegate(object sender, StateChangedEventArgs e);

    public delegate void InstanceEventHandler(object sender, InstanceEventArgs e);

    public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);

    public class BlockEventArgs : EventArgs
    {
        public BlockEventArgs(Block block) { Block = block; }
        public Block Block { get; private set; }
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(Connection connection) { Connection = connection; }
        public Connection Connection { get; private set; }
    }

    public class ContextEventArg : EventArgs
    {
        public ContextEventArg(IScriptContext context) { Context = context; }
        public IScriptContext Context { get; private set; }
    }

    public class EventTriggeredEventArgs : EventArgs
    {
        public EventTriggeredEventArgs(Block block) { Block = block; }
        public Block Block { get; private set; }
    }

    public class InstanceEventArgs : EventArgs
    {
        public InstanceEventArgs(object instance) { Instance = instance; }
        public object Instance { get; private set; }
    }

    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
