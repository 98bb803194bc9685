/*
 * Holds blocks and the links between them, copied into private lists at construction and exposed
 * as sequences. Fragments are combined with Merge and pruned with RemoveBlocks.
 * RemoveDanglingLinks then drops links that leave the fragment.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
    public class SequenceFragment
    {
        public SequenceFragment()
        {
            blocks = new List<Block>();
            links = new List<Link>();
        }

        public SequenceFragment(IEnumerable<Block> blocks, IEnumerable<Link> links)
        {
            this.blocks = blocks.ToList();
            this.links = links.ToList();
        }

        public void RemoveDanglingLinks()
        {
            // A link from A to B survives only if A and B are both still listed.
            links = new List<Link>(links.Where(l => blocks.Contains(l.Source.Block) && blocks.Contains(l.Target.Block)));
        }

        public void RemoveBlocks(IEnumerable<Block> blocksToRemove)
        {
            // Only links whose source is removed go here. Links into removed blocks stay until
            // RemoveDanglingLinks runs.
            links.RemoveAll(l => blocksToRemove.Contains(l.Source.Block));
            blocks.RemoveAll(b => blocksToRemove.Contains(b));
        }

        public void Merge(SequenceFragment additionalFragment)
        {
            // Duplicates are not checked, so merging the same fragment twice repeats its blocks
            // and links.
            blocks.AddRange(additionalFragment.blocks);
            links.AddRange(additionalFragment.links);
        }

        public IEnumerable<Block> Blocks
        {
            get { return blocks; }
        }

        public IEnumerable<Link> Links
        {
            get { return links; }
        }

        private List<Block> blocks;
        private List<Link> links;
    }
}
