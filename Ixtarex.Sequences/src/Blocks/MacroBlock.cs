/*
 * A script block that groups a set of blocks and links into one macro and exposes chosen inner
 * connections as its own public connections. Built from a sequence fragment, it copies the
 * fragment's blocks and links and gives every block an id in the sequence. It then exposes each
 * connection that is already public or that is linked to something outside the fragment. Any
 * outside link is re-created in the sequence against the macro's new connection. Built from a
 * relative path, it only records the path and sequence. Clear resets everything except Info
 * connections, and Reload clears the block and then re-initializes it from the stored path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Ixtarex.Logs;

namespace Ixtarex.Sequences.Blocks
{
    [SequenceBlock("Macro", null)] // Visibility must be handled by the specific tool, not here.
    public class MacroBlock : ScriptBlock
    {
        private string fileName;
        private string relativePath;

        /// <summary>
        /// Each pair maps a connection exposed on the macro to the inner block connection it stands
        /// for; the lookups below search these pairs from either side.
        /// </summary>
        public List<(Connection macroConnection, Connection originalConnection)> PublicConnections { get; set; } = new List<(Connection macroConnection, Connection originalConnection)>();

        #region Init

        public MacroBlock() : base()
        {
            Text = "Macro";
        }

        /// <summary>
        /// Load the macroblock from a sequence block list and a link list
        /// </summary>
        public void Init(SequenceFragment sequenceFragment, Sequence sequence, bool replacingExistingBlocks, Func<SizeF> resizeFunction = null)
        {
            Sequence = sequence;
            GetMacroPropertiesFromSequenceFragment(sequenceFragment, sequence, replacingExistingBlocks);
            Init(resizeFunction);
        }

        /// <summary>
        /// Load the macroblock from a macro xml file
        /// </summary>
        public void Init(string relativePath, Sequence sequence, Func<SizeF> resizeFunction = null)
        {
            RelativePath = relativePath;
            Sequence = sequence;
            Init(resizeFunction);
        }

        /// <summary>
        /// OfType is deferred but reads Blocks now, so EntryPoints follows later changes to this
        /// list object but not a list assigned afterwards. Initialized is set last.
        /// </summary>
        private void Init(Func<SizeF> resizeFunction)
        {
            EntryPoints = Blocks.OfType<EventBlock>();
            if (resizeFunction != null)
            {
                ResizeMacro(resizeFunction);
            }
            Initialized = true;
        }
        #endregion

        #region Methods

        public void Clear()
        {
            Sequence = null;
            // Only Info connections survive, while the exposed connections are dropped together
            // with their pairings in PublicConnections.
            ConnectionsList.RemoveAll(connection => connection.Type != ConnectionType.Info);
            PublicConnections.Clear();
            Blocks.Clear();
            Links.Clear();
            EntryPoints = Enumerable.Empty<EventBlock>();
            Initialized = false;
        }

        public void Reload()
        {
            // Path and sequence are read before Clear, which sets Sequence to null. The re-init
            // passes no resize function.
            var relativePath = RelativePath;
            var sequence = Sequence;
            Clear();
            Init(relativePath, sequence);
        }

        #region Connections info handling

        /// <summary>
        /// Matches on block id and connection name rather than on reference; with null-conditional
        /// ids, two blocks without SerialHints compare equal. With no match, Find returns the
        /// default tuple, so the result is null.
        /// </summary>
        public Connection GetOriginalConnection(Connection connection)
        {
            return PublicConnections.Find(co => co.macroConnection.Block.SerialHints?.Id == connection.Block.SerialHints?.Id && co.macroConnection.Name == connection.Name).originalConnection;
        }

        /// <summary>
        /// Same id-and-name match on the original side, but SerialHints is dereferenced directly,
        /// so both blocks need it set. Returns null when no pair matches.
        /// </summary>
        public Connection GetPublicConnection(Connection connection)
        {
            var (publicConnection, _) = PublicConnections.Find(co => co.originalConnection.Block.SerialHints.Id == connection.Block.SerialHints.Id && co.originalConnection.Name == connection.Name);
            return publicConnection;
        }

        /// <summary>
        /// Builds "Block.Connection"; an unnamed block falls back to its SequenceBlock attribute
        /// name, e.g. an unnamed macro block with connection "in0" gives "Macro.in0".
        /// </summary>
        public string GetConnectionInfo(Connection connection)
        {
            string blockName = connection.Block.Name;
            if (string.IsNullOrWhiteSpace(connection.Block.Name))
            {
                var attribute = connection.Block.GetType().GetCustomAttributes(typeof(SequenceBlockAttribute), true).FirstOrDefault() as SequenceBlockAttribute;
                if (attribute != null && attribute.Name != null)
                {
                    blockName = attribute.Name;
                }
            }
            return blockName + "." + connection.Name;
        }
        #endregion

        #endregion

        #region Macro initialization

        /// <summary>
        /// Copies the fragment's lists, makes sure every block has an id in the sequence, then
        /// exposes the boundary connections.
        /// </summary>
        private void GetMacroPropertiesFromSequenceFragment(SequenceFragment sequenceFragment, Sequence sequence, bool replacingExistingBlocks)
        {
            Blocks = sequenceFragment.Blocks.ToList();
            Links = sequenceFragment.Links.ToList();

            foreach (var block in Blocks)
            {
                sequence.GetOrCreateBlockId(block);
            }

            CopyConnectionsFromSequenceFragment(sequenceFragment, replacingExistingBlocks);
        }

        /// <summary>
        /// Stores only the relative path, which through RelativePath also updates the file name and
        /// caption.
        /// </summary>
        public void Save(string filePath, string relativePath)
        {
            RelativePath = relativePath;
        }

        #region Connections creation

        /// <summary>
        /// Walks fragment blocks in id order so the numbering of public connections is repeatable.
        /// DisableOnChangeEvent is set around the loop, and a single OnChanged follows only when
        /// existing blocks are being replaced.
        /// </summary>
        private void CopyConnectionsFromSequenceFragment(SequenceFragment sequenceFragment, bool replacingExistingBlocks)
        {
            DisableOnChangeEvent = true;
            foreach (var block in sequenceFragment.Blocks.OrderBy(block => block.SerialHints.Id))
            {
                foreach (var originalConnection in block.Connections)
                {
                    if (originalConnection.IsPublic)
                    {
                        CreatePublicConnection(originalConnection);
                    }
                    else if (originalConnection.Connected)
                    {
                        var outsideLinks = GetConnectionOutsideLinks(originalConnection, sequenceFragment);
                        if (outsideLinks.Count > 0)
                        {
                            var outsideConnection = CreatePublicConnection(originalConnection);
                            ChangeMacroOutsideLinksToSequenceLinks(outsideLinks, originalConnection, outsideConnection);
                        }
                    }
                }
            }
            DisableOnChangeEvent = false;
            if (replacingExistingBlocks)
            {
                OnChanged();
            }
        }

        /// <summary>
        /// A link counts as outside when either end's block is not in the fragment; links wholly
        /// inside the fragment are not returned.
        /// </summary>
        private List<Link> GetConnectionOutsideLinks(Connection connection, SequenceFragment sequenceFragment)
        {
            var links = new List<Link>();
            foreach (var link in connection.Links)
            {
                if (!sequenceFragment.Blocks.Contains(link.Source.Block) || !sequenceFragment.Blocks.Contains(link.Target.Block))
                {
                    links.Add(link);
                }
            }
            return links;
        }

        /// <summary>
        /// The name is the original name plus the count of macro connections of the same type so
        /// far, e.g. with one Input already present, an inner "in" becomes "in1".
        /// </summary>
        private Connection CreatePublicConnection(Connection originalConnection)
        {
            var macroConnection = new Connection(originalConnection.Name + ConnectionsList.FindAll(c => c.Type == originalConnection.Type).Count(),
                this, originalConnection.Type, originalConnection.DataType, originalConnection.IsOptional);

            AddPublicConnection(macroConnection, originalConnection);
            OnChanged();
            return macroConnection;
        }

        /// <summary>
        /// Marking the inner connection public makes a later fragment copy expose it again.
        /// </summary>
        public void AddPublicConnection(Connection macroConnection, Connection originalConnection)
        {
            ConnectionsList.Add(macroConnection);
            PublicConnections.Add((macroConnection, originalConnection));
            originalConnection.IsPublic = true;
        }

        /// <summary>
        /// Each outside link is re-created with the inner connection replaced by the macro's public
        /// one, keeping priority, serial hints and text, and the old link is removed from the
        /// macro's own Links if present.
        /// </summary>
        private void ChangeMacroOutsideLinksToSequenceLinks(IEnumerable<Link> links, Connection connection, Connection outsideConnection)
        {
            foreach (var link in links)
            {
                var source = link.Source == connection ? outsideConnection : link.Source;
                var target = link.Target == connection ? outsideConnection : link.Target;

                Link clone = new Link(source, target)
                {
                    Priority = link.Priority,
                    SerialHints = link.SerialHints,
                    Text = link.Text
                };

                Sequence.AddLink(clone);
                if (Links.Contains(link))
                    Links.Remove(link);

            }
        }

        #endregion Connections creation

        private void ResizeMacro(Func<SizeF> resizeFunction)
        {
        }
        #endregion

        #region Properties
        public IEnumerable<Block> EntryPoints { get; private set; }
        public Sequence Sequence { get; private set; }

        /// <summary>
        /// All the blocks of the macro block without the internal in and out blocks (public connections)
        /// </summary>
        public List<Block> Blocks { get; set; }
        /// <summary>
        /// All the links of the macro block
        /// </summary>
        public List<Link> Links { get; set; }
        public bool Initialized { get; private set; }

        /// <summary>
        /// Blank or unchanged values are ignored; setting it updates the caption but not
        /// RelativePath.
        /// </summary>
        [BlockProperty]
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                if (fileName == value || string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                fileName = value;
                Text = fileName;
                OnChanged();
            }
        }

        /// <summary>
        /// Setting the path derives the file name and caption, e.g. "macros/door.xml" gives "door";
        /// it writes the field directly, so FileName's blank check does not apply.
        /// </summary>
        public string RelativePath
        {
            get
            {
                return relativePath;
            }
            set
            {
                if (relativePath == value)
                {
                    return;
                }
                relativePath = value;
                fileName = Path.GetFileNameWithoutExtension(relativePath);
                Text = fileName;
                OnChanged();
            }
        }
        #endregion

    }
}
