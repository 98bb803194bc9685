// Stand-in for the Ixtarex engine's sequence file loader (engine library absent); the block format is unknown, so sequences load without blocks.
using System.Collections.Generic;
using System.Xml.Linq;
using Ixtarex.Sequences.Blocks;

namespace Ixtarex.Sequences
{
    public static class SequenceLoader
    {
        public static Sequence FromXml(XDocument xml, ISequenceFileManager fileManager, bool initBlocks, bool editorMode, bool keepErrorBlocks, bool loadMacros, string filePath, IScriptComponent owner)
        {
            return new Sequence { FilePath = filePath, Owner = owner };
        }

        public static void GetMacroElementsFromFile(XDocument xml, MacroBlock macroBlock)
        {
            macroBlock.Blocks = new List<Block>();
            macroBlock.Links = new List<Link>();
        }
    }
}
