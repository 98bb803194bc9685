// Stand-in for the Ixtarex engine's sequence connections and links (engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
    public class Connection
    {
        private readonly List<Link> links = new List<Link>();

        public Connection(string name, Block block, ConnectionType type, Type dataType = null, bool isOptional = false)
        {
            Name = name;
            Block = block;
            Type = type;
            DataType = dataType;
            IsOptional = isOptional;
        }

        public string Name { get; private set; }
        public Block Block { get; private set; }
        public ConnectionType Type { get; private set; }
        public Type DataType { get; private set; }
        public bool IsOptional { get; private set; }
        public bool IsPublic { get; set; }
        public bool Enabled { get; set; } = true;

        public IEnumerable<Link> Links => links;

        public bool Connected => links.Count > 0;

        internal void AddLink(Link link) => links.Add(link);

        internal void RemoveLink(Link link) => links.Remove(link);

        // A parameter reads the value block linked to it.
        public object GetValue(IScriptContext context)
        {
            var source = links.Select(l => l.Source == this ? l.Target : l.Source).Select(c => c.Block).OfType<ValueBlock>().FirstOrDefault();
            return source?.Get(context);
        }
    }

    public class Link
    {
        public Link(Connection source, Connection target)
        {
            Source = source;
            Target = target;
        }

        public Connection Source { get; private set; }
        public Connection Target { get; private set; }
        public int Priority { get; set; }
        public SerialHints SerialHints { get; set; }
        public string Text { get; set; }
    }
}
