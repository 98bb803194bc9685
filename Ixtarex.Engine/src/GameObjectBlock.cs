using System;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// <see cref="GameObject"/> variants block.
    /// </summary>
    [SequenceBlock("Game Object", "Value")]
    public class GameObjectBlock : ValueBlock
    {
        /// <summary>
        /// Path property of the block.
        /// </summary>
        private InstanceField path;

        /// <summary>
        /// The return typed result connection of the block.
        /// </summary>
        private Connection getConnection;

        /// <summary>
        /// The stored game object that was found using the <see cref="path"/>.
        /// Our current solution is to do this in <see cref="Init(IScriptContext)"/>, this way
        /// the object will most probably be loaded. We decided to search for
        /// the object from the path and cache it for performance reasons.
        /// Pay attention to not handle creating or deleting game objects
        /// as we don't guarantee keeping sync between the path and the stored object.
        /// </summary>
        private GameObject obj;

        /// <summary>
        /// Raised whenever the <see cref="Path"/> property is set.
        /// </summary>
        private event EventHandler PathChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="GameObjectBlock"/> class.
        /// </summary>
        public GameObjectBlock()
        {
            // One result pin, created at construction; its count does not change with the path.
            this.getConnection = base.AddResult("get", null);
            // Uses the implicit string-to-InstanceField conversion, so Path starts empty rather
            // than null.
            this.path = string.Empty;

            this.PathChanged += this.GameObjectBlock_PathChanged;
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // NOTE: added for editor purposes
            this.Text = this.Path.Value;
        }

        /// <summary>
        /// Initialize this with context.
        /// </summary>
        /// <param name="context">Used to initialize the block.</param>
        public override void Init(IScriptContext context)
        {
            base.Init(context);
            // Caches the game object when the script starts; objects created or deleted later are
            // not tracked.
            this.SetGameObjectFromPathProperty(context);
        }

        /// <summary>
        /// Sets the <see cref="GameObject"/> result using the <see cref="Path"/> property.
        /// </summary>
        /// <param name="context">The script context used for retrieving path.</param>
        private void SetGameObjectFromPathProperty(IScriptContext context)
        {
            // A null result from the cast makes the next line throw.
            var sequenceComponent = context.GetScriptOwner() as SequenceComponent;
            this.obj = sequenceComponent.GameObject.FindObject(this.path.Value);

            if (this.obj == null)
            {
#pragma warning disable 612, 618
                // Uses the class name when the block has no name, so the log always identifies a
                // block.
                var blockName = string.IsNullOrWhiteSpace(Name) ? "GameObjectBlock" : Name;
                Ixtarex.Log.AddEntry(Logs.LogLevel.Type2, blockName + ".Path:'" + Path.Value + "' from Sequence '" + sequenceComponent.SequencePath + "' on SequenceComponent at path:'" + sequenceComponent.Path + "' is not a valid path.");
#pragma warning restore 612, 618
            }
        }

        /// <summary>
        /// Whenever the <see cref="PathChanged"/> is called, refresh the connections.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private void GameObjectBlock_PathChanged(object sender, EventArgs e)
        {
            // Unsubscribes during Init so a path set from within Init cannot recurse into this
            // handler.
            this.PathChanged -= this.GameObjectBlock_PathChanged;

            // NOTE: replicate initial constructor code
            // so that pins will be created after path is set
            // not ideal, but this is how the sequences work
            // as the pin count seems to be constant during playback
            this.Init();

            this.PathChanged += this.GameObjectBlock_PathChanged;
        }

        /// <summary>
        /// Handles the PathChanged event.
        /// </summary>
        private void OnPathChanged()
        {
            if (this.PathChanged != null)
            {
                this.PathChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Retrieve the data stored in this object.
        /// </summary>
        /// <param name="context">The SequenceScript that retrieved this object.</param>
        /// <returns>Retrieved object.</returns>
        public override object Get(IScriptContext context)
        {
            // Retries only while nothing is cached and the path is not blank; once an object is
            // found it is kept even if the path changes.
            if (this.obj == null && !string.IsNullOrWhiteSpace(this.path.Value))
            {
                this.SetGameObjectFromPathProperty(context);
            }

            return this.obj;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="GameObjectBlock"/> can be written.
        /// </summary>
        /// <value><c>true</c> if this instance can be written; otherwise, <c>false</c>.</value>
        public override bool CanWrite => true;

        /// <summary>
        /// Gets the type of the displayed data.
        /// </summary>
        /// <value>The type of the data.</value>
        public override Type DataType => typeof(GameObject);

        /// <summary>
        /// The path property of this block, displayed in the sequence editor.
        /// </summary>
        /// <value>The path property.</value>
        [BlockProperty(Exposable = true)]
        public InstanceField Path
        {
            get { return this.path; }
            set
            {
                // Setting the path does not reset the cached object.
                this.path = value;
                this.OnPathChanged();

                this.OnChanged();
            }
        }

        /// <summary>
        /// The specified name of the game object block.
        /// </summary>
        /// <value>The name.</value>
        [BlockProperty]
        public override string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                this.OnChanged();
            }
        }
    }
}
