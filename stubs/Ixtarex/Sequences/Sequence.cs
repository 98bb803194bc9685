// Stand-in for the Ixtarex engine's sequence (visual script) container (engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Sequences.Blocks;

namespace Ixtarex.Sequences
{
    public class Sequence : IDisposable
    {
        private readonly List<Block> blocks = new List<Block>();
        private readonly List<Link> links = new List<Link>();
        private int lastBlockId;

        public static IGame GameInterface { get; set; }

        public string FilePath { get; set; }

        public IScriptComponent Owner { get; set; }

        public ISequenceHost Host { get; private set; }

        public DebugContext DebugContext { get; set; }

        public IEnumerable<Block> Blocks => blocks;

        public IEnumerable<MacroBlock> MacroBlocks => blocks.OfType<MacroBlock>();

        public IEnumerable<Link> Links => links;

        public void AddBlock(Block block)
        {
            GetOrCreateBlockId(block);
            blocks.Add(block);
        }

        public int GetOrCreateBlockId(Block block)
        {
            if (block.SerialHints == null)
                block.SerialHints = new SerialHints { Id = ++lastBlockId };
            else
                lastBlockId = Math.Max(lastBlockId, block.SerialHints.Id);
            return block.SerialHints.Id;
        }

        public void AddLink(Link link)
        {
            links.Add(link);
            link.Source.AddLink(link);
            link.Target.AddLink(link);
        }

        public void Init(ISequenceHost host)
        {
            Host = host;
            foreach (var block in blocks.ToList())
                block.Init(host);
        }

        // Follows the links leaving an output through the action blocks they reach.
        public FiberResult Run(Connection output, IScriptContext context)
        {
            var pending = new Queue<Connection>();
            pending.Enqueue(output);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                foreach (var link in current.Links.Where(l => l.Source == current && l.Target.Enabled).OrderBy(l => l.Priority).ToList())
                {
                    if (link.Target.Block is ActionBlock action)
                    {
                        var result = new RunResult();
                        action.Run(link.Target, context, result);
                        if (result.Connection != null)
                            pending.Enqueue(result.Connection);
                    }
                }
            }
            return FiberResult.Completed;
        }

        public void OnStart()
        {
        }

        public void OnStop(ISequenceHost host)
        {
        }

        public void Dispose()
        {
            Host = null;
            links.Clear();
            blocks.Clear();
        }
    }

    public class DebugContext
    {
        public event InstanceEventHandler BreakpointReached;
        public event EventHandler Continue;
        public event EventHandler Step;

        public void OnContinue() => Continue?.Invoke(this, EventArgs.Empty);
    }
}
