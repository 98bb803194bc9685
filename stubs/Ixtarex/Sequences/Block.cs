// Stand-in for the Ixtarex engine's sequence block base classes (engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Sequences
{
    public class SerialHints
    {
        public int Id { get; set; }
    }

    public abstract class Block
    {
        protected string name;

        public virtual string Name
        {
            get { return name; }
            set { name = value; OnChanged(); }
        }

        public string Text { get; set; }

        public SerialHints SerialHints { get; set; }

        public List<Connection> ConnectionsList { get; } = new List<Connection>();

        public IEnumerable<Connection> Connections => ConnectionsList;

        public bool DisableOnChangeEvent { get; set; }

        public event BlockEventHandler Changed;

        public void OnChanged()
        {
            if (!DisableOnChangeEvent)
                Changed?.Invoke(this, new BlockEventArgs(this));
        }

        public virtual void Init()
        {
        }

        public virtual void Init(IScriptContext context)
        {
        }

        protected Connection AddConnection(string connectionName, ConnectionType type, Type dataType = null, bool isOptional = false)
        {
            var connection = new Connection(connectionName, this, type, dataType, isOptional);
            ConnectionsList.Add(connection);
            return connection;
        }

        protected Connection AddInput(string connectionName) => AddConnection(connectionName, ConnectionType.Input);

        protected Connection AddEventOutput(string connectionName) => AddConnection(connectionName, ConnectionType.EventOutput);

        protected Connection AddResult(string connectionName, Type dataType) => AddConnection(connectionName, ConnectionType.Result, dataType);
    }

    public abstract class ScriptBlock : Block
    {
    }

    public abstract class EventBlock : ScriptBlock
    {
    }

    public abstract class ActionBlock : ScriptBlock
    {
        public abstract void Run(Connection input, IScriptContext context, RunResult result);
    }

    public abstract class ValueBlock : Block
    {
        public enum ScopeEnum
        {
            LocalEnum,
            SequenceEnum,
            LevelEnum
        }

        public ScopeEnum Scope { get; set; }

        public abstract object Get(IScriptContext context);

        public virtual bool CanWrite => false;

        public virtual Type DataType => typeof(object);
    }

    public class RunResult
    {
        public Connection Connection { get; private set; }
        public BehaviorTreeFlowResult Result { get; private set; } = BehaviorTreeFlowResult.Undefined;

        public void Set(Connection connection, BehaviorTreeFlowResult result)
        {
            Connection = connection;
            Result = result;
        }
    }
}
