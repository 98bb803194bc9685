using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// <see cref="Component"/> variant block.
    /// </summary>
    [SequenceBlock("Component", "Value")]
    public class ComponentBlock : ValueBlock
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
        /// The stored component that was found using the <see cref="Path"/>.
        /// Our current solution is to do this in <see cref="Init(IScriptContext)"/>, this way
        /// the component will most probably be loaded. We decided to search for
        /// the component from the path and cache it for performance reasons.
        /// Pay attention to not handle creating or deleting components
        /// as we don't guarantee keeping sync between the path and the stored object.
        /// </summary>
        private Component obj;

        /// <summary>
        /// Displayed component type name.
        /// </summary>
        private string componentTypeName = "";

        /// <summary>
        /// Component type on which to search the component.
        /// </summary>
        private Type componentType = typeof(Component);

        /// <summary>
        /// Raised whenever the <see cref="Path"/> property is set.
        /// </summary>
        private event EventHandler PathChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentBlock"/> class.
        /// </summary>
        public ComponentBlock()
        {
            // The single result pin is created once here; the pin count stays constant during
            // playback.
            this.getConnection = base.AddResult("get", null);
            // Relies on an implicit conversion from string to InstanceField, so Path is never null
            // after construction.
            this.path = string.Empty;

            // Re-runs Init whenever Path is set, so the editor text follows the path.
            this.PathChanged += this.ComponentBlock_PathChanged;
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
            // Resolves the component at script start; the cached value stays unchanged if
            // components are later created or removed.
            this.SetComponentFromPathProperty(context);
        }

        /// <summary>
        /// Sets the <see cref="Component"/> result using the <see cref="Path"/> property.
        /// </summary>
        /// <param name="context">The script context used for retrieving path.</param>
        private void SetComponentFromPathProperty(IScriptContext context)
        {
            // The cast yields null if the script owner is not a SequenceComponent, and the next
            // line then throws.
            var sequenceComponent = context.GetScriptOwner() as SequenceComponent;
            this.obj = sequenceComponent.GameObject.FindComponent(this.path.Value);

            if (this.obj == null)
            {
#pragma warning disable 612, 618
                // Falls back to the class name so the log line always names a block.
                var blockName = string.IsNullOrWhiteSpace(Name) ? "ComponentBlock" : Name;
                Ixtarex.Log.AddEntry(Logs.LogLevel.Type2, blockName + ".Path:'" + Path.Value + "' from Sequence '" + sequenceComponent.SequencePath + "' on SequenceComponent at path:'" + sequenceComponent.Path + "' is not a valid path.");
#pragma warning restore 612, 618
            }
            else if (!DataType.IsAssignableFrom(this.obj.GetType()))
            {
#pragma warning disable 612, 618
                // string.Format calls ToString on the InstanceField here, while the line above
                // logs Path.Value.
                Ixtarex.Log.AddEntry(Logs.LogLevel.Type2, string.Format("Object with path {0} is not of specified type {1}.", this.Path, DataType.FullName));
#pragma warning restore 612, 618
            }
        }

        /// <summary>
        /// Whenever the <see cref="PathChanged"/> is called, refresh the connections.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ComponentBlock_PathChanged(object sender, EventArgs e)
        {
            // Detaches itself while Init runs so that a path change made during Init cannot
            // re-enter this handler.
            this.PathChanged -= this.ComponentBlock_PathChanged;

            // NOTE: replicate initial constructor code
            // so that pins will be created after path is set
            // not ideal, but this is how the sequences work
            // as the pin count seems to be constant during playback
            this.Init();

            this.PathChanged += this.ComponentBlock_PathChanged;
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
            // Retries the lookup on each Get while nothing is cached and the path is not blank, so
            // an object loaded after Init is picked up later; a blank path always returns null
            // without logging.
            if (this.obj == null && !string.IsNullOrWhiteSpace(this.path.Value))
            {
                this.SetComponentFromPathProperty(context);
            }

            return this.obj;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ComponentBlock"/> can be written.
        /// </summary>
        /// <value><c>true</c> if this instance can be written; otherwise, <c>false</c>.</value>
        public override bool CanWrite => true;

        /// <summary>
        /// Gets the type of the displayed data.
        /// </summary>
        /// <value>The type of the data.</value>
        public override Type DataType => this.componentType;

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
                // The new path clears the cached component, so the next Get looks it up again.
                this.path = value;
                this.obj = null;
                this.OnPathChanged();

                this.OnChanged();
            }
        }

        /// <summary>
        /// The specified name of the component block.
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

        /// <summary>
        /// Component type by which to search. Display.
        /// </summary>
        /// <value>The component type.</value>
        [BlockProperty]
        [Choice("ComponentTypes_Values")]
        public string ComponentType
        {
            get { return this.componentTypeName; }
            set
            {
                // Assigning the same name again does nothing, so pin links are removed only on a
                // real change.
                if (this.componentTypeName != value)
                {
                    this.componentTypeName = value;

                    if (!string.IsNullOrEmpty(this.componentTypeName))
                    {
                        // The name is resolved through sequence reflection; an empty name resets
                        // the type to the base Component type.
                        this.componentType = SequenceReflection.Instance.GetType(this.componentTypeName);
                    }
                    else
                    {
                        this.componentType = typeof(Component);
                    }

                    // in sequence editor force removal of any links on pins
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets the values at enable in editor.
        /// </summary>
        /// <value>The component types.</value>
        private Dictionary<string, object> ComponentTypes_Values
        {
            get
            {
                // The empty entry lets the editor choose no filter, which maps back to
                // typeof(Component).
                var collection = new Dictionary<string, object>();
                collection.Add(string.Empty, string.Empty);
                foreach (var type in ComponentAssemblies.ComponentTypes.Where((t) =>
                {
                    // Lists only types marked visible through Scriptable or Exposed attributes.
                    return t.GetCustomAttributes<ScriptableAttribute>().Any(a => a.Visible) || t.GetCustomAttributes<ExposedAttribute>().Any(a => a.Visible);
                }))
                {
                    // Dictionary.Add throws if two listed types share a full name.
                    collection.Add(type.FullName, type.FullName);
                }

                return collection;
            }
        }
    }
}
