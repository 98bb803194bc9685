/*
 * Hosts a sequence script loaded from a .seq file on a game object, runs it each frame through a
 * sequence host and a state machine, and exposes the sequence's level-scoped value blocks as
 * editable properties. Loading goes from SequencePath through the world's sequence cache XML into
 * SequenceLoader, then CreateHost binds the sequence to a host and the state machine starts. The
 * component lifecycle methods (OnCreate, OnStart, OnActivate) and path or file changes decide when
 * the sequence is loaded, reloaded or unloaded. User edits to exposed parameters are flagged so a
 * reload from a changed file can carry them into the new blocks. Debug breakpoints in the running
 * sequence pause and resume the world.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using Ixtarex.Sequences.Blocks;
    using Ixtarex.Templates;
    using Ixtarex.Util;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    [Scriptable, Component("Scripting/Sequence", false)]
    public class SequenceComponent : Component, IScriptComponent, IPropertyProvider, IDisposable
    {
        private string sequencePath;
        /// <summary>
        /// Shared by StateRandomNumber, RandomNumber and NextFloatInRange; created once per
        /// component.
        /// </summary>
        private Random random;
        protected ISequenceHost host;
        /// <summary>
        /// Created once in the constructor and not replaced in this class, so the forwarding events
        /// below reach the same machine across sequence reloads.
        /// </summary>
        private StateMachine stateMachine;
        protected Sequence sequence;
        protected SequenceCacheComponent sequenceCache;
        /// <summary>
        /// Keyed by displayedName + "." + property name; rebuilt by LoadExposedParameters and
        /// emptied by UnloadSequence.
        /// </summary>
        private Dictionary<string, ExposedParameter> exposedParameters = new Dictionary<string, ExposedParameter>();

        /// <summary>
        /// Forwards subscriptions straight to the state machine, so handlers attach to it rather
        /// than to this component and survive unload and reload of the sequence.
        /// </summary>
        public event StateChangedDelegate EnterState
        {
            add
            {
                if (this.stateMachine != null)
                    this.stateMachine.EnterState += value;
            }
            remove
            {
                if (this.stateMachine != null)
                    this.stateMachine.EnterState -= value;
            }
        }

        public event StateChangedDelegate PostEnterState
        {
            add
            {
                if (this.stateMachine != null)
                    this.stateMachine.PostEnterState += value;
            }
            remove
            {
                if (this.stateMachine != null)
                    this.stateMachine.PostEnterState -= value;
            }
        }

        public event StateChangedDelegate ChangingState
        {
            add
            {
                if (this.stateMachine != null)
                    this.stateMachine.ChangingState += value;
            }
            remove
            {
                if (this.stateMachine != null)
                    this.stateMachine.ChangingState -= value;
            }
        }

        public event StateChangedDelegate ExitState
        {
            add
            {
                if (this.stateMachine != null)
                    this.stateMachine.ExitState += value;
            }
            remove
            {
                if (this.stateMachine != null)
                    this.stateMachine.ExitState -= value;
            }
        }

        [Scriptable]
        public event EventHandler SequenceStart
        {
            add
            {
                if (this.stateMachine != null)
                    this.stateMachine.SequenceStart += value;
            }
            remove
            {
                if (this.stateMachine != null)
                    this.stateMachine.SequenceStart -= value;
            }
        }

        [Scriptable]
        public event EventHandler OnSequenceEnabled;

        [Scriptable]
        public event EventHandler OnSequenceDisabled;

        [TemplateIgnore(true), Scriptable, Browsable(false)]
        public string State => this.stateMachine.State;

        [Scriptable]
        public event EventHandler UpdateState;

        /// <summary>
        /// Subscribes its own EnterState handler first, so StateTime and StateRandomNumber are
        /// reset on every state entry whatever handlers scripts add later.
        /// </summary>
        public SequenceComponent()
        {
            this.random = new Random();
            this.stateMachine = new StateMachine(this);
            this.stateMachine.EnterState += new StateChangedDelegate(this.stateMachine_EnterState);
            this.sequence = null;
        }

        public Sequence GetSequence() => 
            this.sequence;

        public string GetSequencePath() => 
            this.SequencePath;

        public object[] GetGameObjectComponents()
        {
            return base.GameObject.Components.ToArray<Component>();
        }

        /// <summary>
        /// base.GameObject is typed GameObject, so this binds to the private GameObject overload
        /// rather than the object overload.
        /// </summary>
        public object GetGameObjectComponent(string type) => 
            this.GetGameObjectComponent(base.GameObject, type);

        /// <summary>
        /// An empty instanceName searches this component's own object; otherwise it tries
        /// FindObject, then GetChildByName from this object, then from the world root, and returns
        /// null if all three miss. A World request short-circuits before any lookup.
        /// </summary>
        public object GetGameObjectComponent(string instanceName, string type)
        {
            if (type == typeof(World).FullName)
            {
                return base.GameObject.World;
            }
            GameObject rootObject = base.GameObject;
            GameObject objectToSearchBy = rootObject;
            if (instanceName != "")
            {
                objectToSearchBy = rootObject.FindObject(instanceName);
                if (objectToSearchBy == null)
                {
                    objectToSearchBy = rootObject.GetChildByName(instanceName, true);
                }
                if (objectToSearchBy == null)
                {
                    objectToSearchBy = base.World.Root.GetChildByName(instanceName, true);
                }
            }
            return ((objectToSearchBy != null) ? this.GetGameObjectComponent(objectToSearchBy, type) : null);
        }

        /// <summary>
        /// Accepts any object from script code and returns null unless it is a GameObject.
        /// </summary>
        public object GetGameObjectComponent(object gameObject, string type) => 
            ((gameObject is GameObject) ? this.GetGameObjectComponent((GameObject) gameObject, type) : null);

        /// <summary>
        /// Matches the type name against each component's full type name and every base type, so
        /// asking for a base class returns the first component deriving from it; for example
        /// "Ixtarex.Engine.Component" returns the first component in the list. The World and
        /// GameObject names return the object's world or the object itself.
        /// </summary>
        private object GetGameObjectComponent(GameObject gameObject, string type)
        {
            if (type == typeof(World).FullName)
            {
                return gameObject.World;
            }
            if (!(type == typeof(GameObject).FullName))
            {
                return gameObject.Components.FirstOrDefault<Component>(delegate (Component c) {
                    for (Type t = c.GetType(); t != null; t = t.BaseType)
                    {
                        if (t.FullName == type)
                        {
                            return true;
                        }
                    }
                    return false;
                });
            }
            return gameObject;
        }

        public virtual object GetGameObject() => 
            base.GameObject;

        public string GetGameObjectName() => 
            base.GameObject.Path;

        public IStateMachine GetStateMachine() => 
            this.stateMachine;

        /// <summary>
        /// Path.Combine yields the second path unchanged when it is rooted, so an absolute
        /// SequencePath is checked as is and a relative one is resolved under the data path.
        /// </summary>
        public bool IsPathValid =>
            ((!string.IsNullOrEmpty(this.SequencePath) && File.Exists(System.IO.Path.GetFullPath(System.IO.Path.Combine(GameApplication.Instance.DataPath, this.SequencePath)))) ? true : false);

        [RequireFastAccess(FastAccessType.PresentationLayer), FileName("Sequence", "*.seq", UpdateOnTextChange=true)]
        public virtual string SequencePath
        {
            get => 
                this.sequencePath;
            // Assigning the current value again does nothing; only a real change triggers a reload
            // or unload.
            set
            {
                if (this.sequencePath != value)
                {
                    this.sequencePath = value;
                    this.OnSequencePathChanged(value);
                }
            }
        }

        private bool keepInHeadless = true;
        public bool KeepInHeadless
        {
            get { return keepInHeadless; }
            // Turning this off in headless mode unloads a loaded sequence at once; turning it back
            // on does not reload it until the path changes or the component is started or
            // activated.
            set
            {
                keepInHeadless = value;
                if(World.Headless && keepInHeadless == false && sequence != null)
                {
                    this.UnloadSequence();
                }
            }
        }

        [Browsable(false), Scriptable]
        public int stateNum { get; set; }

        [Scriptable, Browsable(false), TemplateIgnore(true)]
        public float StateTime { get; private set; }

        [Scriptable, TemplateIgnore(true), Browsable(false)]
        public float StateRandomNumber { get; private set; }

        /// <summary>
        /// Passes true so GetXml is asked to replace its cached XML, and null so no user overrides
        /// are carried over; all exposed values return to what the file holds.
        /// </summary>
        public void ResetExposedParameters()
        {
            this.ReloadSequenceAndParameters(true, null);
        }

        /// <summary>
        /// Snapshots only user-edited entries into a new dictionary keyed by displayedName, so they
        /// outlive the clear done by UnloadSequence during a reload.
        /// </summary>
        private Dictionary<string, ExposedParameter> GetOverridenParameters()
        {
            Dictionary<string, ExposedParameter> dictionary = new Dictionary<string, ExposedParameter>();
            foreach (ExposedParameter parameter in this.exposedParameters.Values)
            {
                if (parameter.overridenByUser)
                {
                    dictionary.Add(parameter.displayedName, parameter);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Returns without loading when headless and KeepInHeadless is off, or when GlfStream does
        /// not report the path as existing. Any failure drops the host and is rethrown wrapped in
        /// SequenceException with the path.
        /// </summary>
        protected virtual void LoadSequence(bool replaceSequenceCache = false)
        {
            if (!KeepInHeadless && World.Headless)
                return;

            try
            {
                if (!GlfStream.Exists(this.SequencePath))
                {
                    return;
                }

                // Ensures sequenceCache is set before GetXml is called on it.
                InitLoadingCacheEvents();

                XDocument xml = sequenceCache.GetXml(this.SequencePath, replaceSequenceCache);
                if (xml != null)
                {
                    string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(GameApplication.Instance.DataPath, this.SequencePath));
                    this.sequence = SequenceLoader.FromXml(xml, null, true, false, false, true, fullPath, this);
                }
            }
            catch (Exception innerException)
            {
                this.host = null;
                throw new SequenceException("Could not load sequence " + this.SequencePath, innerException);
            }
        }

        /// <summary>
        /// Disposes the sequence before the host and raises PropertyProviderChanged so property
        /// consumers drop the cleared parameter list.
        /// </summary>
        private void UnloadSequence()
        {
            this.sequence?.Dispose();
            this.sequence = null;

            this.host?.Dispose();
            this.host = null;

            this.exposedParameters?.Clear();

            PropertyProviderChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Top-level blocks are scanned before macro blocks; this order decides which duplicate
        /// name keeps the plain form in GetUniqueName.
        /// </summary>
        private void LoadExposedParameters(Dictionary<string, ExposedParameter> overridenParameters = null)
        {
            if (this.sequence == null)
            {
                return;
            }

            this.exposedParameters?.Clear();

            this.LoadExposedParameters(this.sequence.Blocks, overridenParameters);

            foreach (MacroBlock block in this.sequence.MacroBlocks)
            {
                this.LoadExposedParameters(block.Blocks, overridenParameters);
            }

            PropertyProviderChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only ValueBlocks with level scope and a non-empty name are exposed. An EnumBlock is
        /// skipped unless its EnumType string resolves with Type.GetType, since GetPropertyType and
        /// GetPropertyValue need that type.
        /// </summary>
        private void LoadExposedParameters(IEnumerable<Block> blocks, Dictionary<string, ExposedParameter> overridenParameters = null)
        {
            foreach (ValueBlock block in Enumerable.Where<ValueBlock>(Enumerable.OfType<ValueBlock>(blocks), delegate (ValueBlock block) {
                return block.Scope == ValueBlock.ScopeEnum.LevelEnum;
            }))
            {
                if (!string.IsNullOrEmpty(block.Name))
                {
                    EnumBlock enumBlock = block as EnumBlock;
                    if ((enumBlock == null) || (!string.IsNullOrWhiteSpace(enumBlock.EnumType.Value) && (Type.GetType(enumBlock.EnumType.Value) != null)))
                    {
                        foreach (PropertyInfo info in Enumerable.Where<PropertyInfo>(block.GetType().GetProperties(), delegate (PropertyInfo prop) {
                            return this.IsExposedProperty(prop);
                        }))
                        {
                            this.CreateExposedParameter(block, info, overridenParameters);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A property counts as exposed only when it carries a BlockPropertyAttribute whose
        /// Exposable is true.
        /// </summary>
        private bool IsExposedProperty(PropertyInfo property)
        {
            BlockPropertyAttribute customAttribute = (BlockPropertyAttribute) Attribute.GetCustomAttribute(property, typeof(BlockPropertyAttribute));
            if (customAttribute == null)
            {
                return false;
            }
            return customAttribute.Exposable;
        }

        /// <summary>
        /// When a previous snapshot has an entry with the same display name, its current value is
        /// copied onto the new block and the flag is kept, so edits persist across a file reload as
        /// long as names come out the same.
        /// </summary>
        private void CreateExposedParameter(ValueBlock block, PropertyInfo property, Dictionary<string, ExposedParameter> overridenParameters)
        {
            ExposedParameter parameter;
            ExposedParameter item = new ExposedParameter {
                block = block,
                property = property,
                displayedName = this.GetUniqueName(block.Name)
            };
            if ((overridenParameters != null) && overridenParameters.TryGetValue(item.displayedName, out parameter))
            {
                item.property.SetValue(item.block, parameter.property.GetValue(parameter.block));
                item.overridenByUser = true;
            }
            this.exposedParameters.Add(item.displayedName + "." + property.Name, item);
        }

        /// <summary>
        /// Order matters: unload clears host and parameters, load builds a new sequence, a host is
        /// created only once the component has started (before that OnStart does it), and
        /// parameters are read last from the new blocks. If loading throws, the later steps do not
        /// run.
        /// </summary>
        private void ReloadSequenceAndParameters(bool replaceSequenceCache = false, Dictionary<string, ExposedParameter> overridenParameters = null)
        {
            this.UnloadSequence();
            this.LoadSequence(replaceSequenceCache);
            if (base.Started)
            {
                this.LoadHostAndStateMachine();
            }
            this.LoadExposedParameters(overridenParameters);
        }

        /// <summary>
        /// Compares against display names already registered. Three blocks named "Speed" get
        /// "Speed", "Speed (0)" and "Speed (1)" in scan order, so with a property P the keys are
        /// "Speed.P", "Speed (0).P" and "Speed (1).P".
        /// </summary>
        private string GetUniqueName(string originalName)
        {
            if (Enumerable.FirstOrDefault<KeyValuePair<string, ExposedParameter>>(this.exposedParameters, param => (param.Value.displayedName == originalName)).Key != null)
            {
                int suffix = 0;
                string key;
                do
                {
                    key = string.Format("{0} ({1})", originalName, suffix++);
                }
                while (Enumerable.Any<ExposedParameter>(this.exposedParameters.Values, param => (param.displayedName == key)));
                return key;
            }
            return originalName;
        }

        /// <summary>
        /// Overridable so derived components can supply another ISequenceHost implementation.
        /// </summary>
        protected virtual ISequenceHost CreateHostInstance() => 
            new SequenceHost(this, this.stateMachine);

        /// <summary>
        /// Requires a loaded sequence, since sequence.Init is called on it; LoadHostAndStateMachine
        /// checks this before calling.
        /// </summary>
        protected void CreateHost()
        {
            this.host = this.CreateHostInstance();
            this.host.CurrentSequenceExecutedChanged += new Ixtarex.Sequences.PropertyChangedEventHandler(this.Host_CurrentSequenceExecutedChanged);
            this.host.Sequence = this.sequence;
            this.sequence.Init(this.host);
            this.host.SetSequence(this.sequence);
        }

        /// <summary>
        /// Moves the breakpoint, continue and step handlers from the previously executed sequence
        /// to the new one, so only the sequence currently executing can pause the world.
        /// </summary>
        private void Host_CurrentSequenceExecutedChanged(object sender, Ixtarex.Sequences.PropertyChangedEventArgs e)
        {
            Sequence oldValue = e.OldValue as Sequence;
            Sequence newValue = e.NewValue as Sequence;
            if ((oldValue != null) && (oldValue.DebugContext != null))
            {
                oldValue.DebugContext.BreakpointReached -= new InstanceEventHandler(this.host_BreakpointReached);
                oldValue.DebugContext.Continue -= new EventHandler(this.Sequence_Continue);
                oldValue.DebugContext.Step -= new EventHandler(this.Sequence_Step);
            }
            if ((newValue != null) && (newValue.DebugContext != null))
            {
                newValue.DebugContext.BreakpointReached += new InstanceEventHandler(this.host_BreakpointReached);
                newValue.DebugContext.Continue += new EventHandler(this.Sequence_Continue);
                newValue.DebugContext.Step += new EventHandler(this.Sequence_Step);
            }
        }

        /// <summary>
        /// Registers Resume as the callback for when the world resumes, then pauses it.
        /// </summary>
        private void host_BreakpointReached(object sender, InstanceEventArgs e)
        {
            base.World.PauseNow(new World.ResumeDelegate(this.Resume));
            base.World.Pause();
        }

        private void Sequence_Continue(object sender, EventArgs e)
        {
            base.World.PlayMode = PlayMode.Playing;
            base.World.Unpause();
        }

        /// <summary>
        /// Unpauses and signals continue only when host.Step reports true; otherwise the world
        /// stays paused.
        /// </summary>
        private void Sequence_Step(object sender, EventArgs e)
        {
            if (this.host.Step())
            {
                base.World.PlayMode = PlayMode.Playing;
                base.World.Unpause();
                if (this.sequence.DebugContext != null)
                {
                    this.sequence.DebugContext.OnContinue();
                }
            }
        }

        public void Resume()
        {
            this.host.Resume();
        }

        /// <summary>
        /// Detaches from CurrentSequenceExecutedChanged after disposing the host so no further
        /// sequence changes reach this component.
        /// </summary>
        public void Dispose()
        {
            if (this.host != null)
            {
                this.host.Dispose();
                this.host.CurrentSequenceExecutedChanged -= new Ixtarex.Sequences.PropertyChangedEventHandler(this.Host_CurrentSequenceExecutedChanged);
                this.host = null;
            }
            if (this.sequence != null)
            {
                this.sequence.Dispose();
                this.sequence = null;
            }
        }

        private void stateMachine_EnterState(object sender, StateChangedEventArgs e)
        {
            this.StateTime = 0f;
            // Next(0, 100) gives a whole number from 0 to 99, stored as float.
            this.StateRandomNumber = (float) this.random.Next(0, 100);
        }

        [Scriptable]
        public void Log(string message)
        {
            this.GameLog(message);
        }

        public void GameLog(string message)
        {
        }

        /// <summary>
        /// StateTime advances even with no host. A failing host update drops the host, so later
        /// frames skip it, and the error is rethrown with the path; OnUpdateSequence runs only when
        /// no exception occurred.
        /// </summary>
        public override void OnUpdate()
        {
            this.StateTime += base.World.DeltaTime.Seconds;
            if (this.host != null)
            {
                try
                {
                    this.host.Update(base.World.DeltaTime.Seconds);
                }
                catch (Exception innerException)
                {
                    this.host = null;
                    throw new SequenceException("Error while updating sequence " + this.SequencePath, innerException);
                }
            }
            this.OnUpdateSequence();
        }

        /// <summary>
        /// The cache is fetched first, a sequence is loaded only if enabled and none was loaded at
        /// creation, and the host and state machine start only when a sequence exists.
        /// </summary>
        public override void OnStart()
        {
            this.InitLoadingCacheEvents();

            if (this.Enabled && (this.sequence == null))
            {
                this.LoadSequence(false);
            }
            this.LoadHostAndStateMachine();
            if (this.sequence != null)
            {
                this.sequence.OnStart();
            }
        }

        public override void OnStop()
        {
            if (this.sequence != null)
            {
                this.sequence.OnStop(this.host);
            }
        }

        private void LoadHostAndStateMachine()
        {
            if (this.Enabled)
            {
                if (this.sequence != null)
                {
                    this.CreateHost();
                    this.stateMachine.Start();
                }
            }
        }

        /// <summary>
        /// Loads the sequence and its parameters at creation so they can be edited before the
        /// component starts; no host exists yet at this point.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            if (!string.IsNullOrEmpty(this.SequencePath) && (this.sequence == null))
            {
                this.LoadSequence(false);
                this.LoadExposedParameters(null);
            }
        }

        /// <summary>
        /// Reloads with a replaced cache when started but without a sequence, then raises
        /// OnSequenceEnabled on every activation.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            if (base.Started && (this.sequence == null))
            {
                this.LoadSequence(true);
                this.LoadHostAndStateMachine();
            }
            this.OnSequenceEnabled?.Invoke(this, EventArgs.Empty);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            this.OnSequenceDisabled?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUpdateSequence()
        {
            if (this.UpdateState != null)
            {
                this.UpdateState(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A valid path reloads without user overrides, except in headless mode with KeepInHeadless
        /// off; an invalid or empty path unloads any current sequence.
        /// </summary>
        private void OnSequencePathChanged(string sequencePath)
        {
            if (this.IsPathValid)
            {
                if(KeepInHeadless || !World.Headless)
                    this.ReloadSequenceAndParameters(false, null);
            }
            else
            {
                this.UnloadSequence();
            }
        }

        /// <summary>
        /// Posts the reload to the world's context so it runs there instead of on the thread
        /// raising the file event, and keeps user-edited values while forcing fresh XML.
        /// </summary>
        private void OnSequenceFileChanged(object source, FileSystemEventArgs e)
        {
            base.World.Context.Post(delegate (object x) {
                this.ReloadSequenceAndParameters(true, this.GetOverridenParameters());
            }, null);
        }

        public float Time
        {
            get
            {
                return this.World.TotalTime.Milliseconds;
            }
        }

        public bool IsPaused
        {
            get
            {
                return World.PlayMode == PlayMode.PlayingPaused;
            }
        }

        [TemplateIgnore(true), Browsable(false), Scriptable]
        public float RandomNumber
            => (float)random.Next(0, 100);
        /// <summary>
        /// Fetches the world's cache once and keeps it; GetXML below needs this done first.
        /// </summary>
        protected void InitLoadingCacheEvents()
        {
            if (sequenceCache == null)
            {
                sequenceCache = SequenceCacheComponent.FromWorld(this.World);
            }
        }

        public XDocument GetXML(string path, bool replaceSequenceCache = false)
            => this.sequenceCache.GetXml(path, replaceSequenceCache);

        /// <summary>
        /// Returns a value in [min, max); with min 2, max 6 and NextDouble 0.25 the result is 2 +
        /// 0.25 * 4 = 3.
        /// </summary>
        [Scriptable]
        public float NextFloatInRange(float min, float max)
        {
            float randomValue = (float)random.NextDouble();
            return min + randomValue * (max - min);
        }

        /// <summary>
        /// Runs once per type: only native event name creation goes to the engine profiler, while
        /// push and pop callbacks do nothing.
        /// </summary>
        static SequenceComponent()
        {
            Ixtarex.Sequences.Profiler.CreateNativeStringCallback = (eventName) => Profiler.CreateNativeProfilerEvent(eventName);
            Ixtarex.Sequences.Profiler.PushEventManagedStringCallback = (eventName) => { return; };
            Ixtarex.Sequences.Profiler.PushEventNativeStringCallback = (nativeEventName) => { return; };
            Ixtarex.Sequences.Profiler.PopEventCallback = () => { return; };
        }

        public event EventHandler PropertyProviderChanged;

        /// <summary>
        /// Names are the exposedParameters keys, such as "Speed.P".
        /// </summary>
        public IEnumerable<string> GetPropertyNames()
        {
            if (exposedParameters.Count == 0)
            {
                return Enumerable.Empty<string>();
            }

            return exposedParameters.Keys;
        }

        public bool ProvidesAllUnknownProperties() => true;

        /// <summary>
        /// Returns true when PropertyReference finds no instance member of that name on this
        /// component, matching ProvidesAllUnknownProperties returning true.
        /// </summary>
        public bool HasProperty(string name)
        {
            return (new PropertyReference(this, name, null, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null)).MemberInfo == null;
        }

        /// <summary>
        /// Reports the type an editor should show rather than the stored field type: Color for
        /// colors, the resolved enum type, GameObject, Component or CombinedPropertyField, else the
        /// block property's own type. Unknown names give null.
        /// </summary>
        public Type GetPropertyType(string name)
        {
            ExposedParameter result;
            if (!exposedParameters.TryGetValue(name, out result))
	            return null;

            var block = result.block;
            if (block is ColorBlock)
            {
                return typeof(Color);
            }

            if (block is EnumBlock)
            {
                return Type.GetType((block as EnumBlock).EnumType.Value);
            }

            if (block is GameObjectBlock)
            {
                return typeof(GameObject);
            }

            if (block is ComponentBlock)
            {
                return typeof(Component);
            }

            if (block is PropertyBlock)
            {
                return typeof(CombinedPropertyField);
            }

            return result.property.PropertyType;
        }

        /// <summary>
        /// Converts stored field values into live objects: the color through its ARGB value, the
        /// enum name parsed into the enum type, and instance paths resolved through this object's
        /// FindComponent or FindObject. Unknown names give null.
        /// </summary>
        public object GetPropertyValue(string name)
        {
            ExposedParameter result;

            if (!exposedParameters.TryGetValue(name, out result))
                return null;

            var originalValue = result.property.GetValue(result.block);
            var block = result.block;
            if (block is ColorBlock)
            {
                System.Drawing.Color color = (System.Drawing.Color)originalValue;
                return Color32.FromARGB((uint)color.ToArgb()).ToColor();
            }

            if (block is EnumBlock)
            {
                return Enum.Parse(Type.GetType((block as EnumBlock).EnumType.Value), ((EnumValueField)originalValue).Value);
            }

            if (block is ComponentBlock)
            {
                string componentName = ((InstanceField)originalValue).Value;
                return GameObject.FindComponent(componentName);
            }

            if (block is GameObjectBlock)
            {
                return GameObject.FindObject(((InstanceField)originalValue).Value);
            }

            return originalValue;
        }

        public IEnumerable<Attribute> GetPropertyAttributes(string name)
        {
            yield return new CategoryAttribute("Parameters");
            yield return new TemplateIgnoreAttribute(true);
        }

        /// <summary>
        /// Converts editor values back into block field forms, the inverse of GetPropertyValue;
        /// objects and components are stored as paths relative to this object or this component,
        /// and a null or mismatched value yields an InstanceField built from null. Unknown names
        /// are ignored; any set marks the entry as user-overridden so a file reload keeps it.
        /// </summary>
        public void SetPropertyValue(string name, object value)
        {
            ExposedParameter result;
            if (!exposedParameters.TryGetValue(name, out result))
	            return;

            var block = result.block;
            if (block is ColorBlock)
            {
                // The value must be a Color here; another type makes this cast throw.
                Color color = (Color)value;
                value = System.Drawing.Color.FromArgb((int) color.ToColor32().ToARGB());
            }
            else if (block is EnumBlock)
            {
                value = new EnumValueField(value?.ToString());
            }
            else if (block is GameObjectBlock)
            {
                value = new InstanceField((value as GameObject)?.GetRelativePath(GameObject));
            }
            else if (block is ComponentBlock)
            {
                value = new InstanceField((value as Component)?.GetRelativePath(this));
            }
            else if (block is PropertyBlock)
            {
                value = new CombinedPropertyField(value?.ToString());
            }

            result.property.SetValue(result.block, value);
            result.overridenByUser = true;
        }

        /// <summary>
        /// Links one exposed property to the block instance it lives on; overridenByUser marks
        /// values that GetOverridenParameters carries across reloads.
        /// </summary>
        private class ExposedParameter
        {
            public ValueBlock block;
            public PropertyInfo property;
            public string displayedName;
            public bool overridenByUser;
        }
    }
}
