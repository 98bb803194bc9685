/*
 * Connects the engine to a native animation system. It loads an animation database and builds a
 * root animation context for the owning game object from the chosen character, package and state
 * machine, then advances that context every frame. The setters for database, character, package
 * and state machine all lead into UpdateRootContext. That method rebuilds the context only once
 * the component is created and both database path and character are set; otherwise it resets it.
 * Dictionary and ignored-target changes are only flagged dirty and are applied at the start of the
 * next OnUpdate. Animation variables appear as dynamic properties through IPropertyProvider, with
 * types and values read by variable index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ixtarex.Collections;
using Ixtarex.ComponentModel;
using Ixtarex.Templates;
using Ixtarex.Util;
using static Ixtarex.Engine.GameApplication;
using System.ComponentModel;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [ComponentAttribute("Animation/Animator", false)]
    [HelpURL("https://docs.example/display/PHANTOM/Animator+Component")]
    public partial class AnimatorComponent : BaseAnimatorComponent, IPropertyProvider, IFastAccess
    {
        /// <summary>
        /// Path of the loaded database, and the argument to the character queries and to root
        /// context creation; assigning it through DatabasePath loads the file and clears the
        /// dependent selections.
        /// </summary>
        private string databasePath;
        private string retargetingDatabasePath;
        private string character;
        private string animationPackage;
        private string rootStateMachine;
        /// <summary>
        /// Set when the dictionary list changes or the root context is rebuilt; OnUpdate consumes
        /// it, so clip overrides are reapplied at most once per frame however many changes came in.
        /// </summary>
        private bool dictionaryIsDirty;
        /// <summary>
        /// May be null; UpdateDictionary treats a null list, and null entries inside it, as nothing
        /// to override.
        /// </summary>
        private List<string> dictionaries;
        private bool animationFilterIsDirty;
        private List<string> ignoredTargets;
        /// <summary>
        /// Starts empty, so TriggerEvent raises nothing until a name is chosen, and
        /// OnDatabasePathChanged sets it back to empty.
        /// </summary>
        private string animEventToRaise = "";
        /// <summary>
        /// Last CLR type found for each variable name, filled by GetPropertyType and cleared on
        /// every context rebuild; it lets GetPropertyType still answer for a name the current
        /// context no longer knows.
        /// </summary>
        private Dictionary<string, Type> VariablesTypes = new Dictionary<string, Type>();

        public AnimatorComponent()
        {
            // The application singleton holds this handler, so the Disposing handler removes it
            // again; without that, the singleton would keep referencing a disposed component and
            // keep calling it.
            GameApplication.Instance.DataChanged += Game_DataChanged;
            Disposing += AnimatorComponent_Disposing;
        }

        public void AnimatorComponent_Disposing()
        {
            GameApplication.Instance.DataChanged -= Game_DataChanged;
        }

        /// <summary>
        /// Character, package, state machine and pending event name refer to the previous
        /// database. They are blanked so stale names are not passed to the new root context, and
        /// the time scale is reset to normal speed. It runs after the database is loaded, so
        /// GlobalTimeScale is written to the new native state.
        /// </summary>
        void OnDatabasePathChanged()
        {
            character = "";
            animationPackage = "";
            rootStateMachine = "";
            GlobalTimeScale = 1.0f;
            animEventToRaise = "";
        }

        #region Properties

        [Ixtarex.Util.FileName("Collada Databases", "*.bdae")]
        public string DatabasePath
        {
            get { return databasePath; }
            set 
            {
                // Assigning the current path again does nothing: no reload and no clearing of
                // selections.
                if (databasePath != value)
                {
                    // The field is written before the existence check, so for a missing file the
                    // exception leaves the new path stored while no database is loaded and the
                    // selections are unchanged.
                    databasePath = value;
                    // A null or empty path skips the check but still goes through loading,
                    // clearing and UpdateRootContext.
                    if (!string.IsNullOrEmpty(databasePath) && !GlfStream.Exists(databasePath))
                    {
                        throw new System.IO.FileNotFoundException(databasePath);
                    }

                    AnimSystem_private = World.GetAnimSystemHandle(); // AR DBs should be loaded in the AnimSystem of their respective Components
                    // Order is load, then clear the dependent names, then UpdateRootContext;
                    // because OnDatabasePathChanged blanks character, that call always takes its
                    // reset branch, and a context is built again only after Character is set.
                    LoadDatabase_private(databasePath);
                    OnDatabasePathChanged();
                    UpdateRootContext();
                }
            }
        }

        [Ixtarex.Util.FileName("Collada Databases", "*.bdae")]
        public string RetargetingDatabasePath
        {
            get { return retargetingDatabasePath; }
            set
            {
                // No equality guard, so each assignment reapplies the reference even for the same
                // path; UpdateRootContext also reapplies it after every rebuild.
                retargetingDatabasePath = value;
                SetRetargetingReference(retargetingDatabasePath);
            }
        }

        /// <summary>
        /// The Choice attribute names CharacterNames as the source of allowed values, which are
        /// read from the current database.
        /// </summary>
        [Ixtarex.Util.Choice("CharacterNames")]
        public string Character
        {
            get { return character; }
            set 
            {
                // A new character rebuilds the context with the current package and state machine;
                // the same value does nothing.
                if (character != value)
                {
                    character = value;
                    UpdateRootContext();
                }
            }
        }

        [Ixtarex.Util.Choice("AnimationPackageNames")]
        public string AnimationPackage
        {
            get { return animationPackage; }
            set 
            {
                if (animationPackage != value)
                {
                    animationPackage = value;
                    UpdateRootContext();
                }
            }
        }

        [Ixtarex.Util.Choice("AnimationStateMachineNames")]
        public string RootStateMachine
        {
            get { return rootStateMachine; }
            set 
            {
                if (rootStateMachine != value)
                {
                    rootStateMachine = value;
                    UpdateRootContext();
                }
            }
        }

        public float GlobalTimeScale
        {
            get { return GlobalTimeScale_private; }
            set { GlobalTimeScale_private = value; }
        }

        /// <summary>
        /// Every read fetches a new native string and converts it, so repeated reads each go back
        /// to native code.
        /// </summary>
        public string AnimationVariables
        {
            get 
            {
                return ConvertToString(AnimationVariables_private);
            }
        }

        public string AnimationTrackWeightTables
        {
            get
            {
                return ConvertToString(AnimationTrackWeightTables_private);
            }
        }

        public string AnimationEvents
        {
            get
            {
                return ConvertToString(AnimationEvents_private);
            }
        }

        public string CurrentClips
        {
            get
            {
                return ConvertToString(CurrentClips_private);
            }
        }

        /// <summary>
        /// Copies the native text into a managed string and then destroys the native buffer, so the
        /// pointer must not be used after this call.
        /// </summary>
        private string ConvertToString(IntPtr ptr)
        {
            var ret = MoreMarshal.NativeStringToString(ptr);
            MoreMarshal.DestroyNativeString(ptr);
            return ret;
        }

        /// <summary>
        /// When true, UpdateRootContext runs a zero-time update right after a rebuild, so the new
        /// context is evaluated once without waiting for the next OnUpdate.
        /// </summary>
        public bool ForceUpdateOnContextChange { get; set; }

        #endregion

        #region Template

        [TemplateIgnore(true)]
        public Dictionary<string, string> CharacterNames
        {
            get
            {
                // Names are read from the database at databasePath for indices 0 to count-1; with
                // no path the list stays empty and an empty dictionary results. Each key equals
                // its value, the form the Choice lists use.
                var charNames = new List<string>();
                if (!string.IsNullOrEmpty(databasePath))
                {
                    var numberOfContexts = GetCharacterCount(databasePath);
                    for (uint i = 0; i < numberOfContexts; ++i)
                    {
                        charNames.Add(GetCharacterName(databasePath, i));
                    }
                }
                Dictionary<string, string> charactersDictionary = charNames.ToDictionary(name => name, name => name);
                return charactersDictionary ?? new Dictionary<string, string>();
            }
        }

        [TemplateIgnore(true)]
        public Dictionary<string, string> AnimationPackageNames
        {
            get
            {
                List<string> MyStrings = new List<string>();
                // Unlike characters, packages and state machines are queried without a path, so
                // they reflect whatever the native side currently holds.
                var numberOfPackages = GetAnimationPackageCount();
                
                for (uint i = 0; i < numberOfPackages; ++i)
                {
                    MyStrings.Add(GetAnimationPackageName(i));
                }
                return MyStrings.ToDictionary(a => a, a => a);
            }
        }

        [TemplateIgnore(true)]
        public Dictionary<string, string> AnimationStateMachineNames
        {
            get
            {
                List<string> MyStrings = new List<string>();
                var numberOfStateMachines = GetAnimationStateMachineCount();
                for (uint i = 0; i < numberOfStateMachines; ++i)
                {
                    MyStrings.Add(GetAnimationStateMachineName(i));
                }
                // Distinct is needed because ToDictionary throws on a repeated key; names A, B, A
                // give the keys A and B.
                Dictionary<string, string> animStateMachines = MyStrings.Distinct().ToDictionary(s => s, s => s);
                return animStateMachines ?? new Dictionary<string, string>();
            }
        } 

        [TemplateIgnore(true)]
        public string CurrentStates
        {
            get
            {
                // Same copy-then-destroy sequence as ConvertToString.
                var nativeString = CurrentStates_private;
                var currStates = MoreMarshal.NativeStringToString(nativeString);
                MoreMarshal.DestroyNativeString(nativeString);
                return currStates;
            }
        }

        [TemplateIgnore(true)]
        public List<string> AnimationPackageDictionaries
        {
            get
            {
                // Rebuilt on every read; DictionariesDatabase also uses it to supply the choice
                // list for Dictionaries.
                uint dictionaryCount = GetAnimationDictionaryCount();
                var dictionaries = new List<string>();
                for (uint i = 0; i < dictionaryCount; i++)
                {
                    dictionaries.Add(GetAnimationDictionaryName(i));
                }
                return dictionaries;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing before the component is created, which is why OnActivate calls it again.
        /// With a database and character set, it creates the context and applies the state machine
        /// and retargeting reference if set, optionally updates once, then marks dictionaries and
        /// filter dirty and clears the type cache. Otherwise it resets the context.
        /// </summary>
        private void UpdateRootContext()
        {
            if (Created)
            {
                if (!string.IsNullOrEmpty(databasePath) && !string.IsNullOrEmpty(character))
                {
                    AnimSystem_private = World.GetAnimSystemHandle(); // AR DBs should be loaded in the AnimSystem of their respective Components
                    // The owning game object's native handle is passed, tying the new context to
                    // that object.
                    CreateRootContext_private(databasePath, ((INativeReference)GameObject).Self, character, animationPackage);
                    if (!string.IsNullOrEmpty(rootStateMachine))
                    {
                        SetStateMachine_private(rootStateMachine);
                    }
                    if (!string.IsNullOrEmpty(retargetingDatabasePath))
                    {
                        SetRetargetingReference(retargetingDatabasePath);
                    }
                    if (ForceUpdateOnContextChange)
                    {
                        Update_private(0);
                    }
                    // A fresh context carries none of the earlier dictionary overrides or ignored
                    // targets, so both are reapplied on the next OnUpdate instead of here.
                    dictionaryIsDirty = true;
                    animationFilterIsDirty = true;
                    // Variable indices and types belong to the old context, so any cached type
                    // could be out of date.
                    VariablesTypes.Clear();
                }
                else
                {
                    ResetRootContext_private();
                }
                // Raised on both branches, so listeners can re-read GetPropertyNames after any
                // rebuild or reset.
                PropertyProviderChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void OnActivate()
        {
            UpdateRootContext();
        }

        public override void OnDeactivate()
        {
            // Deactivation only drops the native context; the stored selections remain, so
            // OnActivate can rebuild it unchanged.
            ResetRootContext_private();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Pending dictionary and filter work runs before the frame's update, so this frame
            // already animates with the current overrides and ignored targets.
            if (dictionaryIsDirty)
            {
                UpdateDictionary();
                dictionaryIsDirty = false;
            }

            if (animationFilterIsDirty)
            {
                UpdateAnimationFilter();
                animationFilterIsDirty = false;
            }

            // Advances the context by the frame delta, passed in milliseconds.
            Update_private(World.DeltaTime.Milliseconds);
        }

        private void Game_DataChanged(object sender, DataChangedEventArgs e)
        {
            // Reloads only when the native side has no watcher of its own, a path is set, and the
            // path contains the changed file path; the test is a substring match, so a change to
            // "hero.bdae" matches "data/hero.bdae".
            if (!IsDatabaseWatcherSupported() && !string.IsNullOrEmpty(databasePath) && databasePath.Contains(e.FilePath))
            {
                Reload(databasePath);
            }
        }

        private Dictionary<string, string> DictionariesDatabase
        {
            get
            {
                // Each dictionary name serves as both key and value.
                var dictionary = AnimationPackageDictionaries.ToDictionary(t => t, t => t);

                return dictionary;
            }
        }

        [Ixtarex.Util.Choice("DictionariesDatabase")]
        public List<string> Dictionaries
        {
            get
            {
                return dictionaries;
            }
            set
            {
                // The list reference is stored as given; editing its contents in place does not
                // set the flag, so assign a list to have the change applied.
                dictionaries = value;
                dictionaryIsDirty = true;
            }
        }

        private void UpdateDictionary()
        {
            // Restoring first makes each update start from the original clips, so overrides from
            // earlier updates don't build up. Dictionaries are then applied in list order, and the
            // clips are resolved once after all of them.
            RestoreClips_private();

            if (dictionaries != null)
            {
                foreach (var dictionary in dictionaries)
                {
                    if (dictionary == null)
                        continue;

                    OverrideClips_private(dictionary);
                }
            }

            ResolveDictionaryClips_private();
        }

        public List<string> IgnoredTargets
        {
            get
            {
                return ignoredTargets;
            }
            set
            {
                ignoredTargets = value;
                animationFilterIsDirty = true;
            }
        }

        private void UpdateAnimationFilter()
        {
            // Same reset-then-apply pattern; each non-empty name gets the "-node" suffix, so
            // "Head" ignores the target "Head-node".
            ResetAnimationFilter_private();
            if (ignoredTargets != null)
            {
                foreach (var ignoredTarget in ignoredTargets)
                {
                    if (!string.IsNullOrEmpty(ignoredTarget))
                        IgnoreTarget_private(ignoredTarget + "-node");
                }
            }
        }

        [TemplateIgnore(true)]
        public Dictionary<string, string> AnimationEventDictionnary
        {
            //return the list of available event to raise
            get
            {
                // Names come from AnimationEventList with whitespace removed; Distinct keeps
                // ToDictionary from throwing on a repeated name.
                var animEvent = AnimationEventList;
                Dictionary<string, string> strs = animEvent.Distinct().ToDictionary(s => s, s => s);
                return strs ?? new Dictionary<string, string> ();
            }
        }

        [Category("Events")]
        [Ixtarex.Util.Choice("AnimationEventDictionnary")]
        public string EventToRaise
        {
            get { return animEventToRaise; }
            set 
            {
                // Only stores the name; nothing is raised until TriggerEvent runs.
                if (animEventToRaise != value)
                {
                    animEventToRaise = value;
                }
            }
        }

        [Category("Events")]
        [Ixtarex.Util.Verb("Raise Event")]
        public void TriggerEvent()
        {
            // An empty name raises nothing.
            if(animEventToRaise.Length != 0)
                RaiseEvent(animEventToRaise);
        }
        
        public IEnumerable<string> AnimationEventList
        {
            //transform AnimationEvents string in a list of event names
            get
            {
                List<string> events = new List<string>();
                string animEvent = AnimationEvents;
                if (animEvent != null)
                {
                    // Splits the native text into lines, dropping empty ones, and removes every
                    // whitespace character inside each, so " foot step \r" becomes "footstep".
                    string[] completeEvent = animEvent.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (uint i = 0; i < completeEvent.Length; i++)
                    {
                       //remove all blank
                       completeEvent[i] = Regex.Replace(completeEvent[i], @"\s+", "");
                       events.Add(completeEvent[i]);
                    }
                }
                return events;
            }
        }
        
        public IEnumerable<string> AnimationVariableList
        {
            //transform AnimationVariables string in a list of variable names
            get
            {
                List<string> variables = new List<string>();
                string animVariable = AnimationVariables;
                if (animVariable != null)
                {
                    // Each line is read as name=value; the name is the text before the first '='
                    // with all whitespace removed, so "speed = 1.5" gives "speed", and lines
                    // without '=' are skipped.
                    string[] completeVariables = animVariable.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (uint i = 0; i < completeVariables.Length; i++)
                    {
                        int completeVariablesIndex = completeVariables[i].IndexOf('=');
                        if (completeVariablesIndex != -1)
                        {
                            string variable = completeVariables[i].Substring(0, completeVariablesIndex);
                            variables.Add(Regex.Replace(variable, @"\s+", ""));
                        }
                    }
                }
                return variables;
            }
        }
        #endregion

        #region IPropertyProvider

        /// <summary>
        /// Raised by UpdateRootContext after every rebuild or reset of the context.
        /// </summary>
        public event EventHandler PropertyProviderChanged;

        public IEnumerable<string> GetPropertyNames()
        {
            // The names offered are the variable names of the current context, parsed from
            // AnimationVariables.
            return AnimationVariableList;
        }

        public bool HasProperty(string name)
        {
            var pref = new PropertyReference(this, name);
            return pref.MemberInfo == null;
        }

        public bool ProvidesAllUnknownProperties()
        {
            // Answers true for every call; no name is excluded here.
            return true;
        }

        /// <summary>
        /// Maps the variable's native type to a CLR type. For a name the context doesn't know, it
        /// returns the type cached by an earlier lookup in the same context, else typeof(void). A
        /// native type not covered by the switch also gives void, and that void is cached.
        /// </summary>
        public Type GetPropertyType(string name)
        {
            Type res = typeof(void);
            int Idx = GetVariableIndex(name);
            if (Idx != -1)
            {
                AnimatorComponent.VariableType varType = GetVariableType(Idx);
                switch (varType)
                {
                    case AnimatorComponent.VariableType.Bool:
                        res = typeof(bool);
                        break;
                    case AnimatorComponent.VariableType.Int:
                        res = typeof(int);
                        break;
                    case AnimatorComponent.VariableType.Uint:
                        res = typeof(uint);
                        break;
                    case AnimatorComponent.VariableType.Float:
                        res = typeof(float);
                        break;
                    case AnimatorComponent.VariableType.Color:
                        res = typeof(Color);
                        break;
                    case AnimatorComponent.VariableType.Vector2:
                        res = typeof(Vector2);
                        break;
                    case AnimatorComponent.VariableType.Vector3:
                        res = typeof(Vector3);
                        break;
                    case AnimatorComponent.VariableType.Quaternion:
                        res = typeof(Quaternion);
                        break;
                    case AnimatorComponent.VariableType.String:
                        res = typeof(string);
                        break;
                    default:
                        break;
                }
                
                // Inserts or overwrites the cached type for this name.
                if (!VariablesTypes.ContainsKey(name))
                {
                    VariablesTypes.Add(name, res);
                }
                else 
                {
                    VariablesTypes[name] = res;
                }
            }
            else if (VariablesTypes.ContainsKey(name))
            {
                return VariablesTypes[name];
            }
            return res;
        }

        public object GetPropertyValue(string name)
        {
            object val = null;
            // Unknown names and types not covered by the switch return null; value results come
            // back boxed.
            int Idx = GetVariableIndex(name);
            if (Idx != -1)
            {
                AnimatorComponent.VariableType varType = GetVariableType(Idx);
                switch (varType)
                {
                    case AnimatorComponent.VariableType.Bool:
                        val = GetBoolValue(Idx);
                        break;
                    case AnimatorComponent.VariableType.Int:
                        val = GetIntValue(Idx);
                        break;
                    case AnimatorComponent.VariableType.Uint:
                        val = GetUIntValue(Idx);
                        break;
                    case AnimatorComponent.VariableType.Float:
                        val = GetFloatValue(Idx);
                        break;
                    case AnimatorComponent.VariableType.Color:
                        val = GetColorValue(Idx);
                        break;
                    case AnimatorComponent.VariableType.Vector2:
                        val = GetVector2Value(Idx);
                        break;
                    case AnimatorComponent.VariableType.Vector3:
                        val = GetVector3Value(Idx);
                        break;
                    case AnimatorComponent.VariableType.Quaternion:
                        val = GetQuaternionValue(Idx);
                        break;
                    case AnimatorComponent.VariableType.String:
                        val = GetStringValue(Idx);
                        break;
                    default:
                        break;
                }
            }
            return val;
        }

        public IEnumerable<System.Attribute> GetPropertyAttributes(string name)
        {
            // Every variable gets the same two attributes whatever its name: grouped under
            // "Variables" and excluded from templates.
            yield return new CategoryAttribute("Variables");
            yield return new Templates.TemplateIgnoreAttribute(true);
        }

        /// <summary>
        /// The boxed value must be exactly the variable's type, since casts such as (float)value
        /// throw InvalidCastException for a boxed double or int.
        /// </summary>
        public void SetPropertyValue(string name, object value)
        {
            int Idx = GetVariableIndex(name);
            AnimatorComponent.VariableType varType = GetVariableType(Idx);
            switch (varType)
            {
                case AnimatorComponent.VariableType.Bool:
                    SetBoolValue(Idx, (bool)value);
                    break;
                case AnimatorComponent.VariableType.Color:
                    SetColorValue(Idx, (Color)value);
                    break;
                case AnimatorComponent.VariableType.Float:
                    SetFloatValue(Idx, (float)value);
                    break;
                case AnimatorComponent.VariableType.Int:
                    SetIntValue(Idx, (int)value);
                    break;
                case AnimatorComponent.VariableType.Quaternion:
                    SetQuaternionValue(Idx, (Quaternion)value);
                    break;
                case AnimatorComponent.VariableType.String:
                    SetStringValue(Idx, (string)value);
                    break;
                case AnimatorComponent.VariableType.Uint:
                    SetUIntValue(Idx, (uint)value);
                    break;
                case AnimatorComponent.VariableType.Vector2:
                    SetVector2Value(Idx, (Vector2)value);
                    break;
                case AnimatorComponent.VariableType.Vector3:
                    SetVector3Value(Idx, (Vector3)value);
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
