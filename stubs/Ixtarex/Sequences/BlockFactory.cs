// Stand-in for the Ixtarex engine's sequence block factories (engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Sequences
{
    public class BlockFactory
    {
        public BlockFactory(Type blockType)
        {
            BlockType = blockType;
            Name = blockType.Name;
        }

        public Type BlockType { get; private set; }
        public string Name { get; private set; }

        // One factory per concrete block type found in the loaded assemblies.
        public static IEnumerable<BlockFactory> AllFactories =>
            AssemblyManager.GetAllAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(Block).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => new BlockFactory(t));
    }

    public class SequenceBlockTypeInfo
    {
        public SequenceBlockTypeInfo(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public Type Type { get; private set; }
    }
}
