/*
 * Bridges the managed game to a native audio engine library. Static wrappers convert strings and
 * out parameters for the native exports. The static constructor gives the engine managed callbacks
 * for logging, for file access through the game's own file layer, and for TCP sockets.
 * Editor-exported JSON setup and bank files are parsed into static label-to-GUID and GUID-to-label
 * maps plus variable and state-set definitions, so callers can start actions or expose parameters
 * by label. Socket callbacks keep TcpListener and TcpClient objects in dictionaries keyed by
 * counter handles that the native side passes back, and many entry points return early with a
 * neutral value when the application runs headless.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.Logs;

namespace Ixtarex.VSS
{
    public class VoxSoundSystemFramework : IDisposable, INativeReference
    {
        /// <summary>
        /// All 64 bits set, the same value as ulong.MaxValue.
        /// </summary>
        public const ulong invalidComponentId = 0xFFFFFFFFFFFFFFFF;

        /// <summary>
        /// Paired maps: each Fill method writes label-to-GUID and GUID-to-label together, so the
        /// two halves of a pair stay inverse unless a label or GUID appears twice with different
        /// partners. For example, label A first loaded with GUID g1 and later with g2 maps A to g2,
        /// while the reverse map keeps both g1 to A and g2 to A.
        /// </summary>
        private static ConcurrentDictionary<string, string> actorTemplateLabeltoGUID =
            new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> actorTemplateGUIDtoLabel =
            new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> actionLabeltoGUID =
            new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> actionGUIDtoLabel =
            new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> containerLabeltoGUID =
            new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> containerGUIDtoLabel =
            new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> platformProfilesLabeltoGUID =
            new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> platformProfilesGUIDtoLabel =
            new ConcurrentDictionary<string, string>();
            
        /// <summary>
        /// Filled only from the setup file's game_parameters, keyed by label, so the last
        /// definition with a given label wins.
        /// </summary>
        private static ConcurrentDictionary<string, AudioVariableDefinition> variableDefinitions = 
            new ConcurrentDictionary<string, AudioVariableDefinition>();
            
        /// <summary>
        /// Filled only from the setup file's state_sets, keyed by label, so the last set with a
        /// given label wins.
        /// </summary>
        private static ConcurrentDictionary<string, AudioStateSetDefinition> stateSetDefinitions = 
            new ConcurrentDictionary<string, AudioStateSetDefinition>();

        /// <summary>
        /// Audio context components by Id, filled by AddContext and emptied by RemoveContext; a
        /// ConcurrentDictionary allows enumeration while entries are added or removed.
        /// </summary>
        private static ConcurrentDictionary<ulong, AudioContextComponent> audioContextComponents =
	        new ConcurrentDictionary<ulong, AudioContextComponent>();

        /// <summary>
        /// Serializes the two JSON loaders so their multi-step fills of the shared maps do not
        /// interleave; no other member takes this lock.
        /// </summary>
        private static readonly object m_locker = new object();

        /// <summary>
        /// The callback delegates live in static fields so the garbage collector cannot collect
        /// them while the native library still holds the function pointers made from them. Field
        /// initializers run before the static constructor body, so they exist when it registers
        /// them.
        /// </summary>
        private static LogFunc NativeLogDelegate = new LogFunc(NativeLog);
        private static FileSystemOpenFileFunc OpenFileDelegate = new FileSystemOpenFileFunc(OpenFile);
        private static FileSystemCloseFileFunc CloseFileDelegate = new FileSystemCloseFileFunc(CloseFile);
        private static FileReadFunc FileReadDelegate = new FileReadFunc(FileRead);
        private static FileWriteFunc FileWriteDelegate = new FileWriteFunc(FileWrite);
        private static FileSeekFunc FileSeekDelegate = new FileSeekFunc(FileSeek);
        private static FileTellFunc FileTellDelegate = new FileTellFunc(FileTell);
        private static FileGetSizeFunc FileGetSizeDelegate = new FileGetSizeFunc(FileGetSize);
        private static TcpListenerCreateFunc TcpListenerCreateDelegate = new TcpListenerCreateFunc(TcpListenerCreate);
        private static TcpListenerDestroyFunc TcpListenerDestroyDelegate = new TcpListenerDestroyFunc(TcpListenerDestroy);
        private static TcpListenerListenFunc TcpListenerListenDelegate = new TcpListenerListenFunc(TcpListenerListen);
        private static TcpListenerAcceptFunc TcpListenerAcceptDelegate = new TcpListenerAcceptFunc(TcpListenerAccept);
        private static TcpClientCloseFunc TcpClientCloseDelegate = new TcpClientCloseFunc(TcpClientClose);
        private static TcpClientIsConnectedFunc TcpClientIsConnectedDelegate = new TcpClientIsConnectedFunc(TcpClientIsConnected);
        private static TcpClientReadFunc TcpClientReadDelegate = new TcpClientReadFunc(TcpClientRead);
        private static TcpClientWriteFunc TcpClientWriteDelegate = new TcpClientWriteFunc(TcpClientWrite);

        /// <summary>
        /// Handle counters for sockets. Each new listener or accepted client takes the next value,
        /// starting at 1, so IntPtr.Zero never names a live socket and can signal failure; handles
        /// are not reused after removal.
        /// </summary>
        private static IntPtr s_tcpClientIdx = IntPtr.Zero;
        private static IntPtr s_tcpListnerIdx = IntPtr.Zero;

        /// <summary>
        /// Handle-to-object tables used by the socket callbacks and emptied by CleanShutdown; a
        /// listener's entry stays null from creation until TcpListenerListen succeeds.
        /// </summary>
        private static Dictionary<IntPtr, TcpClient> s_tcpClientInstances =
            new Dictionary<IntPtr, TcpClient>();

        private static Dictionary<IntPtr, TcpListener> s_tcpListenerInstances =
            new Dictionary<IntPtr, TcpListener>();

        /// <summary>
        /// Threshold for forwarding native log lines; it starts at Warning and changes only through
        /// SetLogLevel.
        /// </summary>
        private static Ixtarex.Logs.LogLevel s_currentLogLevel = Ixtarex.Logs.LogLevel.Warning;

        /// <summary>
        /// Native object pointer of this instance, set by InitSelf and zeroed by CloseHandle;
        /// IntPtr.Zero means no native object is held.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;

        /// <summary>
        /// Set at the end of the first Dispose2, so repeated disposal does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// When false, CloseHandle leaves the native object alone and InitSelf suppresses the
        /// finalizer, so another owner must destroy it.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Runs once, before the first use of any static member. Otherwise logging, file and socket
        /// callbacks are registered before any wrapper below can reach the engine; the Boolean
        /// results of the three Register calls are discarded.
        /// </summary>
        static VoxSoundSystemFramework()
        {
            // Headless runs register nothing with the native library.
            if (GameApplication.Instance.Args.Headless)
            {
                return;
            }

            RegisterLogCallbacks(NativeLogDelegate);
            RegisterFileSystemCallbacks(OpenFileDelegate, CloseFileDelegate, FileReadDelegate, FileWriteDelegate,
                FileSeekDelegate, FileTellDelegate, FileGetSizeDelegate);
            RegisterTcpSocketCallbacks(TcpListenerCreateDelegate, TcpListenerDestroyDelegate, TcpListenerListenDelegate,
                TcpListenerAcceptDelegate, TcpClientCloseDelegate, TcpClientIsConnectedDelegate,
                TcpClientReadDelegate, TcpClientWriteDelegate);
        }

        public VoxSoundSystemFramework()
        {
        }

        /// <summary>
        /// These properties return read-only views over the live maps. Callers see later loads
        /// without reading the property again, but cannot change the entries.
        /// </summary>
        public static IReadOnlyDictionary<string, string> ActorTemplateLabeltoGUID
        {
            get { return actorTemplateLabeltoGUID; }
        }

        public static IReadOnlyDictionary<string, string> ActorTemplateGUIDtoLabel
        {
            get { return actorTemplateGUIDtoLabel; }
        }

        public static IReadOnlyDictionary<string, string> ActionLabeltoGUID
        {
            get { return actionLabeltoGUID; }
        }

        public static IReadOnlyDictionary<string, string> ActionGUIDtoLabel
        {
            get { return actionGUIDtoLabel; }
        }

        public static IReadOnlyDictionary<string, string> ContainerLabeltoGUID
        {
            get { return containerLabeltoGUID; }
        }

        public static IReadOnlyDictionary<string, string> ContainerGUIDtoLabel
        {
            get { return containerGUIDtoLabel; }
        }

        public static IReadOnlyDictionary<string, string> PlatformProfilesLabeltoGUID
        {
            get { return platformProfilesLabeltoGUID; }
        }

        public static IReadOnlyDictionary<string, string> PlatformProfilesGUIDtoLabel
        {
            get { return platformProfilesGUIDtoLabel; }
        }

        public static IReadOnlyDictionary<string, AudioVariableDefinition> VariableDefinitions
        {
            get { return variableDefinitions; }
        }

        public static IReadOnlyDictionary<string, AudioStateSetDefinition> StateSetDefinitions
        {
            get { return stateSetDefinitions; }
        }

        public static IReadOnlyDictionary<ulong, AudioContextComponent> AudioContextComponents
        {
            get { return audioContextComponents; }
        }

        /// <summary>
        /// Shuts the native engine down first, then stops every listener that reached the listening
        /// state, closes every accepted client and empties both tables. The handle counters are not
        /// reset, so handles issued afterwards continue from the old counts. Does nothing when
        /// headless.
        /// </summary>
        public static void CleanShutdown()
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }
	        
            Shutdown();

            foreach (var keyValuePair in s_tcpListenerInstances)
            {
                if (keyValuePair.Value != null)
                {
                    keyValuePair.Value.Stop();
                }
            }

            s_tcpListenerInstances.Clear();

            foreach (var keyValuePair in s_tcpClientInstances)
            {
                if (keyValuePair.Value != null)
                {
                    keyValuePair.Value.Close();
                }
            }

            s_tcpClientInstances.Clear();
        }

        #region Lifecycle

        /// <summary>
        /// Pins both out variables with fixed, so their addresses stay valid while the native call
        /// writes the new context and global actor IDs through them; the int result comes straight
        /// from the native call.
        /// </summary>
        public static int CreateContext(out ulong outContextID, out ulong outGlobalActorID)
        {
            unsafe
            {
                fixed (ulong* pOutContextID = &outContextID)
                {
                    fixed (ulong* pOutGlobalActorID = &outGlobalActorID)
                    {
                        return CreateContext_private((IntPtr)pOutContextID,
                            (IntPtr)pOutGlobalActorID);
                    }
                }
            }
        }
        
        public static void DestroyContext(ulong contextID)
        {
	        DestroyContext_private( contextID );
        }
        
        /// <summary>
        /// Store the audio context so we can start actions with it later
        /// </summary>
        public static void AddContext(AudioContextComponent audioContextComponent)
        {
	        // TryAdd keeps the first component stored under an Id; adding another with the same Id
	        // returns false, and that result is ignored.
	        audioContextComponents.TryAdd(audioContextComponent.Id, audioContextComponent);
        }
        
        /// <summary>
        /// Remove the audio context if it was stored
        /// </summary>
        public static void RemoveContext(ulong audioContextComponentId)
        {
	        // Removing an Id that was never added does nothing; the removed component is
	        // discarded.
	        audioContextComponents.TryRemove(audioContextComponentId, out AudioContextComponent component);
        }
        
        /// <summary>
        /// Returns dictionary of all audio context components
        /// </summary>
        public static IReadOnlyDictionary<ulong, AudioContextComponent> GetContexts()
        {
	        // Returns the same live view as AudioContextComponents, not a snapshot.
	        return audioContextComponents;
        }
        
        /// <summary>
        /// Same pinning pattern as CreateContext: the native call writes the new listener ID
        /// through the pinned pointer.
        /// </summary>
        public static int CreateListener(out ulong outListenerID, ulong inContextId)
        {
            unsafe
            {
                fixed (ulong* pOutListenerID = &outListenerID)
                {
                    return CreateListener_private((IntPtr)pOutListenerID, inContextId);
                }
            }
        }

        public static void DestroyListener(ulong listenerID)
        {
	        DestroyListener_private( listenerID );
        }
        
        #endregion

        #region Util

        /// <summary>
        /// This function parses json data obtained from vss editor and fills the dictionaries that connect Ixtarex Labels for VSS elements with their GUIDs
        /// These dictionaries will later be used for any commands received from Unity (or any other modifier),
        /// so that they can begin to control the playback of the audio.
        /// </summary>
        /// <param name="setupBankFileName">
        /// Json text coming from the setup bank (which in turn is coming from the VSS editor)
        /// or bank json.
        /// This json must have two top sectors:
        /// meta (not needed)
        /// data (contains actor_templates and actions arrays used here)
        /// </param>
        public static void LoadEditorSetupInfo(string setupBankFileName)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }
	        
	        // A file that does not exist is not an error: the method returns and the maps keep
	        // their current contents.
	        if (!GlfStream.Exists(setupBankFileName))
            {
                return;
            }

            try
            {
                // The lock covers the whole read, so two loads cannot interleave their Fill steps.
                lock(m_locker)
                {
                    // The stream and both readers are disposed in reverse order when the block
                    // ends, also when an exception leaves it.
                    using (var stream = AssetStream.OpenRead(setupBankFileName, false))

                    using (var streamReader = new StreamReader(stream))
                    using (var reader = new JsonTextReader(streamReader))
                    {
                        // The root token is indexed by 1, so the root must be an array whose
                        // second element is the data object; the first element, the meta section,
                        // is skipped. Any other shape throws and ends in the empty catch.
                        JObject data = (JObject) JToken.ReadFrom(reader)[1];
                        // The fills run in this order and write straight into the shared maps, so
                        // an exception in a later step leaves the earlier steps' entries in place.
                        // For example, a state without a label makes FillStateSetDictionaries
                        // throw: game parameters and platforms are loaded, but this file's actor
                        // templates and actions are not.
                        FillGameParameterDictionaries(data);
                        FillPlatformDictionaries(data);
                        FillStateSetDictionaries(data);
                        FillActorTemplateDictionaries(data);
                        FillActionDictionaries(data);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Same reading path as LoadEditorSetupInfo, but fills only actor templates, actions and
        /// containers. A bank file therefore adds to or overwrites those maps without touching
        /// variables, state sets or platforms, and failures are swallowed the same way.
        /// </summary>
        public static void LoadEditorBankInfo(string bankFileName)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }
	        
	        if (!GlfStream.Exists(bankFileName))
            {
                return;
            }

            try
            {
                lock(m_locker)
                {
                    using (var stream = AssetStream.OpenRead(bankFileName, false))
                    using (var streamReader = new StreamReader(stream))
                    using (var reader = new JsonTextReader(streamReader))
                    {
                        JObject data = (JObject) JToken.ReadFrom(reader)[1];
                        FillActorTemplateDictionaries(data);
                        FillActionDictionaries(data);
                        // Containers come only from bank files, so GetGUIDFromLabel can resolve a
                        // container label only after a bank has been read.
                        FillContainerDictionaries(data);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each element of platforms contributes one label/GUID pair, and a file without that key
        /// leaves the maps unchanged. An element without a label yields a null key, which the
        /// ConcurrentDictionary indexer rejects with an exception that aborts the rest of the load.
        /// </summary>
        private static void FillPlatformDictionaries(JObject data)
        {
            JToken platform_profiles;
            if (data.TryGetValue("platforms", out platform_profiles))
            {
                foreach (var platform_profile in platform_profiles)
                {
                    var id = (string)platform_profile["id"];
                    var label = (string)platform_profile["label"];

                    platformProfilesLabeltoGUID[label] = id;
                    platformProfilesGUIDtoLabel[id] = label;
                }
            }
        }

       /// <summary>
       /// Builds one AudioVariableDefinition per game parameter and stores it only when the
       /// parameter has a properties object; absent default, max or min values keep whatever the
       /// new definition starts with. The obj variable is reused for every lookup, but the foreach
       /// already holds its enumerator over game_parameters, so reassigning obj does not change
       /// what is iterated.
       /// </summary>
       private static void FillGameParameterDictionaries(JObject data)
        {
            JToken obj;
            if (data.TryGetValue("game_parameters", out obj))
            {
                foreach (JObject gameParameter in obj)
                {
                    var definition = new AudioVariableDefinition();
                    definition.Label = (string)gameParameter["label"];
                    
                    if(gameParameter.TryGetValue("properties", out obj))
                    {
                        JObject properties = (JObject) obj;
                        if (properties.TryGetValue("default_value", out obj))
                        {
                            // Convert.ToSingle goes through the token's IConvertible
                            // implementation, so an integer 5 becomes 5.0f; a value that cannot
                            // convert throws and aborts the load.
                            definition.Default = Convert.ToSingle(obj);
                        }
                        
                        if (properties.TryGetValue("max_value", out obj))
                        {
                            definition.Maximum = Convert.ToSingle(obj);
                        }
                        
                        if (properties.TryGetValue("min_value", out obj))
                        {
                            definition.Minimum = Convert.ToSingle(obj);
                        }
                        
                        // Keyed by label, so a later parameter with the same label replaces the
                        // earlier definition.
                        variableDefinitions[definition.Label] = definition;
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds one AudioStateSetDefinition per state set, with States holding the state labels
        /// in file order. A set without a states key is not stored at all, while an empty states
        /// array stores a set with an empty list.
        /// </summary>
        private static void FillStateSetDictionaries(JObject data)
        {
            JToken obj;
            if (data.TryGetValue("state_sets", out obj))
            {
                foreach (JObject stateSet in obj)
                {
                    var definition = new AudioStateSetDefinition();
                    definition.Label = (string)stateSet["label"];

                    if(stateSet.TryGetValue("states", out obj))
                    {
                        JArray states = (JArray) obj;
                        definition.States = new List<string>();

                        foreach(var s in states)
                        { 
                            // A state lacking a label makes GetValue return null and ToObject
                            // throw, which ends the whole load.
                            var statename = ((JObject)s).GetValue("label").ToObject<string>();
                            definition.States.Add(statename);
                        }
                        
                        stateSetDefinitions[definition.Label] = definition;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same pairing as the other label maps, for containers; it is reached only from
        /// LoadEditorBankInfo.
        /// </summary>
        private static void FillContainerDictionaries(JObject data)
        {
            JToken container;
            if (data.TryGetValue("containers", out container))
            {
                foreach (var containers in container)
                {
                    var id = (string)containers["id"];
                    var label = (string)containers["label"];

                    containerLabeltoGUID[label] = id;
                    containerGUIDtoLabel[id] = label;
                }
            }
        }
        
        /// <summary>
        /// These pairs are the lookup used by StartVssAction, StartActionFromLabel and
        /// GetGUIDFromLabel.
        /// </summary>
        private static void FillActionDictionaries(JObject data)
        {
            JToken action;
            if (data.TryGetValue("actions", out action))
            {
                foreach (var actions in action)
                {
                    var id = (string)actions["id"];
                    var label = (string)actions["label"];

                    actionLabeltoGUID[label] = id;
                    actionGUIDtoLabel[id] = label;
                }
            }
        }

        /// <summary>
        /// Actor template pairs are loaded from both setup and bank files; the later file wins on
        /// duplicate labels.
        /// </summary>
        private static void FillActorTemplateDictionaries(JObject data)
        {
            JToken actorTemplate;
            if (data.TryGetValue("actor_templates", out actorTemplate))
            {
                foreach (var actorTemplates in actorTemplate)
                {
                    var id = (string)actorTemplates["id"];
                    var label = (string)actorTemplates["label"];

                    actorTemplateLabeltoGUID[label] = id;
                    actorTemplateGUIDtoLabel[id] = label; 
                }
            }
        }
        
	    /// <summary>
	    /// Fixed folder name that GetAudioResourcesRootFullPath joins to the data path.
	    /// </summary>
	    internal static string GetAudioResourcesRootName()
	    {
		    string outputName = "Audio";
		    return outputName;
	    }
	    
        /// <summary>
        /// For example, a DataPath of /game/data yields /game/data/Audio. Returns null when
        /// headless or when the file system manager reports a null or empty data path.
        /// </summary>
        internal static string GetAudioResourcesRootFullPath()
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return null;
	        }
	        
	        string outputPath = GameApplication.Instance.GetSystem<FileSystemManager>().DataPath;

            if (!string.IsNullOrEmpty(outputPath))
            {
                return outputPath + "/" + GetAudioResourcesRootName();
            }

            return null;
        }

        /// <summary>
        /// Splits on both slash kinds and returns the last segment. So a\b/c.bnk gives c.bnk, a
        /// path without separators comes back unchanged, and a trailing separator gives an empty
        /// string; a null path returns null.
        /// </summary>
        internal static string ExtractFileNameFromPath(string path)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return null;
	        }
	        
	        if (path == null)
	        {
		        return null;
	        }
	        
            char[] delimiter = new char[2] {'/', '\\'};
            string[] arraySplitString = null;

            arraySplitString = path.Split(delimiter);
            // Split on a non-null string always returns at least one element, so len is never
            // negative.
            int len = arraySplitString.GetLength(0) - 1;
            return arraySplitString[len];
        }


        /// <summary>
        /// Resolves the label through GetGUIDFromLabel, then asks the native engine to expose the
        /// masked parameters of that object. False covers headless runs, unresolved labels and a
        /// native refusal; a null label makes the lookup throw.
        /// </summary>
        public static bool AddVssExposedInternalParameters(ulong inContactID, string targetObjectLabel, ulong inParametersMask)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return false;
	        }

	        var ExposedObjectGUID = GetGUIDFromLabel(targetObjectLabel);
	        if (!string.IsNullOrEmpty(ExposedObjectGUID))
	        {
		        return AddExposedInternalParameters(inContactID, ExposedObjectGUID, inParametersMask);
	        }

	        return false;
	        
        }
        
        /// <summary>
        /// Same resolution as AddVssExposedInternalParameters, followed by the native remove call;
        /// an unresolved label returns false without calling native code.
        /// </summary>
        public static bool RemoveVssExposedInternalParameters(ulong inContactID, string targetObjectLabel, ulong inParametersMask)
        {
	        var ExposedObjectGUID = GetGUIDFromLabel(targetObjectLabel);
	        if (!string.IsNullOrEmpty(ExposedObjectGUID))
	        {
		        return RemoveExposedInternalParameters(inContactID, ExposedObjectGUID, inParametersMask);
	        }

	        return false;
	        
        }

        /// <summary>
        /// outValue is -1 whenever false is returned. The native call writes through a pointer to a
        /// stack local seeded with that -1, and the local is copied out only on success, so a
        /// failed native read never changes outValue.
        /// </summary>
        public static bool GetVssInternalParameterValue(ulong inContactID, string targetObjectLabel, ulong parameterId, out float outValue)
        {
	        outValue = -1;
	        var ExposedObjectGUID = GetGUIDFromLabel(targetObjectLabel);
	        if (!string.IsNullOrEmpty(ExposedObjectGUID))
	        {
		        unsafe
		        {
			        float value = outValue;
			        var result = GetExposedInternalParameterValue(inContactID, ExposedObjectGUID, parameterId, (IntPtr)(&value));
			        if (result)
			        {
				        outValue = value;
				        return true;
			        }
		        }
		        
	        }

	        return false;
        }

        /// <summary>
        /// Labels absent from the action map are ignored without any message. The position and
        /// context ID are passed through unchanged, and the playback ID from StartAction is
        /// dropped.
        /// </summary>
        public static void StartVssAction(string actionLabel, float x, float y, float z, ulong contextId )
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }

	        if (actionLabeltoGUID.ContainsKey(actionLabel))
	        {
		        StartAction( actionLabeltoGUID[actionLabel], x, y, z, contextId );
	        }
        }
        
        /// <summary>
        /// The search order is containers, then actions, then actor templates, so a label present
        /// as both container and action resolves to the container's GUID. A null label makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        private static string GetGUIDFromLabel(string label)
        {
	        if (containerLabeltoGUID.ContainsKey(label))
	        {
		        return containerLabeltoGUID[label];
	        } 
	        else if (actionLabeltoGUID.ContainsKey(label))
	        {
		        return actionLabeltoGUID[label];
	        }
	        else if (actorTemplateLabeltoGUID.ContainsKey(label))
	        {
		        return actorTemplateLabeltoGUID[label];
	        }

	        return null;
        }
        
        
        public static void StopAllContainers(ulong actorId)
        {
            // These built-in control labels work only after a loaded setup or bank file listed
            // them as actions; otherwise StartActionFromLabel does nothing.
            StartActionFromLabel("$stop_all_containers", actorId);
        }

        public static void PauseMasterBus(ulong actorId)
        {
	        StartActionFromLabel("$pause_master_bus", actorId);
        }

        public static void ResumeMasterBus(ulong actorId)
        {
	        StartActionFromLabel("$resume_master_bus", actorId);
        }
        
        /// <summary>
        /// Indexes the action map directly and treats KeyNotFoundException as a label that is not
        /// loaded; the returned playback ID is dropped.
        /// </summary>
        private static void StartActionFromLabel(string actionLabel, ulong actorId)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }

	        try
	        {
		        StartAction( actionLabeltoGUID[actionLabel], actorId );
	        }

	        catch (System.Collections.Generic.KeyNotFoundException)
	        {
		        return;
	        }
        }

		/// <summary>
		/// Callback called from the native library. The attribute marks the static method for
		/// native-to-managed calls under Mono ahead-of-time compilation.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback( typeof( LogFunc ) )]
		private static void NativeLog( string category, LogLevel errorLevel, string log )
		{
			if (GameApplication.Instance.Args.Headless)
			{
				return;
			}

			// None silences native logging before any mapping is done.
			if (s_currentLogLevel == Ixtarex.Logs.LogLevel.None)
			{
				return;
			}

			// Fatal, Error, Warning and Debug map to the same-named engine levels; Info, Invalid
			// and None fall through to Verbose.
			Ixtarex.Logs.LogLevel talrolinLogLevel = Ixtarex.Logs.LogLevel.Verbose;
			switch (errorLevel)
			{
				case LogLevel.Fatal:
					talrolinLogLevel = Ixtarex.Logs.LogLevel.Fatal;
					break;
				case LogLevel.Error:
					talrolinLogLevel = Ixtarex.Logs.LogLevel.Error;
					break;
				case LogLevel.Warning:
					talrolinLogLevel = Ixtarex.Logs.LogLevel.Warning;
					break;
				case LogLevel.Debug:
					talrolinLogLevel = Ixtarex.Logs.LogLevel.Debug;
					break;
			}

			// The entry is forwarded when the configured threshold compares greater than or equal
			// to the mapped level, so the result follows the numeric order of
			// Ixtarex.Logs.LogLevel.
			if (s_currentLogLevel >= talrolinLogLevel)
			{
				Log.AddEntry(talrolinLogLevel, log, category);
			}
		}

	    public static Ixtarex.Logs.LogLevel GetLogLevel()
	    {
		    return s_currentLogLevel;
	    }

	    /// <summary>
	    /// Ignored in headless runs, so the threshold keeps its last value there.
	    /// </summary>
	    public static void SetLogLevel(Ixtarex.Logs.LogLevel errorLevel)
	    {
		    if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }

		    s_currentLogLevel = errorLevel;
	    }

	    #endregion

        /// <summary>
        /// The file callbacks forward the native engine's file requests to NativeFileSystem and
        /// NativeFile. In headless runs they return neutral values instead: a zero handle, 0 for
        /// read, write and size, and -1 for seek and tell.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(FileSystemOpenFileFunc))]
        private static IntPtr OpenFile(string filename, int openMode)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return IntPtr.Zero;
	        }
            return NativeFileSystem.OpenFile(filename, openMode);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(FileSystemCloseFileFunc))]
        private static void CloseFile(IntPtr file)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }
	        
            NativeFileSystem.CloseFile(file);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(FileReadFunc))]
        private static int FileRead(IntPtr file, IntPtr buffer, uint size)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return 0;
	        }
            return NativeFile.Read(file, buffer, size);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(FileWriteFunc))]
        private static int FileWrite(IntPtr file, IntPtr buffer, uint size)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return 0;
	        }
            return NativeFile.Write(file, buffer, size);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(FileSeekFunc))]
        private static int FileSeek(IntPtr file, int offset, int seekMode)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return -1;
	        }
            return NativeFile.Seek(file, offset, seekMode);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(FileTellFunc))]
        private static int FileTell(IntPtr file)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return -1;
	        }
            return NativeFile.Tell(file);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(FileGetSizeFunc))]
        private static int FileGetSize(IntPtr file)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return 0;
	        }
            return NativeFile.GetSize(file);
        }

        /// <summary>
        /// Reserves a handle with a null entry; no socket exists until TcpListenerListen. The
        /// counter grows by one per call, so the first call returns 1 and the second returns 2.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(TcpListenerCreateFunc))]
        private static IntPtr TcpListenerCreate()
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return IntPtr.Zero;
	        }
	        
            s_tcpListnerIdx += 1;
            s_tcpListenerInstances[s_tcpListnerIdx] = null;
            return s_tcpListnerIdx;
        }

        /// <summary>
        /// Stops the listener if it reached the listening state, then forgets the handle. An
        /// unknown handle throws KeyNotFoundException, which is caught and ignored.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(TcpListenerDestroyFunc))]
        private static void TcpListenerDestroy(IntPtr tcpListener)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }

	        try
	        {
		        var listener = s_tcpListenerInstances[tcpListener];
		        if (listener != null)
		        {
			        listener.Stop();
		        }

		        s_tcpListenerInstances.Remove(tcpListener);
	        }
	        catch (Exception)
	        {
		        return;
	        }
        }

        /// <summary>
        /// Builds and starts a TcpListener and stores it under the handle, replacing the null
        /// placeholder. Any failure in name resolution, binding or starting returns false and
        /// leaves the stored entry as it was.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(TcpListenerListenFunc))]
        private static bool TcpListenerListen(IntPtr tcpListener, string host, int port)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return false;
	        }
	        
            var listener = s_tcpListenerInstances[tcpListener];
            try
            {
                if (host == "0.0.0.0")
                {
                    listener = new TcpListener(IPAddress.Any, port);
                }
                else
                {
                    listener = new TcpListener(Dns.GetHostEntry(host).AddressList[0], port);
                }

                // Sets the IP time-to-live of the listening socket to one hop on every platform
                // except Android.
                if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Android)
                {
                    listener.Server.Ttl = 1;
                }

                listener.Start();
                s_tcpListenerInstances[tcpListener] = listener;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Non-blocking accept: Pending is checked first, so AcceptTcpClient runs only when a
        /// connection is waiting. Returns the new client handle, or IntPtr.Zero when nothing is
        /// waiting, the handle is unknown or the listener is still null.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(TcpListenerAcceptFunc))]
        private static IntPtr TcpListenerAccept(IntPtr tcpListener)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return IntPtr.Zero;
	        }
	        
            try
            {
                var listener = s_tcpListenerInstances[tcpListener];
                if (listener.Pending())
                {
                    s_tcpClientIdx += 1;
                    // The client counter is shared by all listeners, so client handles are unique
                    // across them.
                    s_tcpClientInstances[s_tcpClientIdx] = listener.AcceptTcpClient();
                    return s_tcpClientIdx;
                }
            }
            catch (Exception)
            {
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Closes and forgets the client. If the handle is unknown, the exception is swallowed and
        /// nothing changes.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(TcpClientCloseFunc))]
        private static void TcpClientClose(IntPtr tcpClient)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return;
	        }
	        
            try
            {
                s_tcpClientInstances[tcpClient].Close();
                s_tcpClientInstances.Remove(tcpClient);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports TcpClient.Connected for the handle; unknown handles give false.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(TcpClientIsConnectedFunc))]
        private static bool TcpClientIsConnected(IntPtr tcpClient)
        {
            if (GameApplication.Instance.Args.Headless)
	        {
		        return false;
	        }

            try
			{
				return s_tcpClientInstances[tcpClient].Connected;
			}
			catch (Exception)
			{
				return false;
			}
        }

        /// <summary>
        /// Reads at most readSize bytes into a managed array, then copies only the readCount bytes
        /// actually received into the native buffer. A return of 0 comes from the stream when the
        /// peer has closed the connection. -1 means headless, an unknown handle or a read error,
        /// and the stream read blocks until data arrives.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(TcpClientReadFunc))]
        private static int TcpClientRead(IntPtr tcpClient, IntPtr outBuffer, uint readSize)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return -1;
	        }

	        try
            {
                    var tcp = s_tcpClientInstances[tcpClient];

                    byte[] readBuffer = new byte[readSize];
                    int readCount = tcp.GetStream().Read(readBuffer, 0, (int) readSize);

                    Marshal.Copy(readBuffer, 0, outBuffer, readCount);

                    return readCount;
            }
            catch (Exception)
            {
            }

            return -1;
        }

        /// <summary>
        /// Copies writeSize bytes out of the native buffer, writes them all and reports writeSize
        /// as the count written. -1 means headless, an unknown handle or a write error.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(TcpClientWriteFunc))]
        private static int TcpClientWrite(IntPtr tcpClient, IntPtr inBuffer, uint writeSize)
        {
	        if (GameApplication.Instance.Args.Headless)
	        {
		        return -1;
	        }

	        try
            {
                    var tcp = s_tcpClientInstances[tcpClient];

                    byte[] writeBuffer = new byte[writeSize];
                    Marshal.Copy(inBuffer, writeBuffer, 0, (int) writeSize);
                    tcp.GetStream().Write(writeBuffer, 0, (int) writeSize);

                    return (int) writeSize;
                
            }
            catch (Exception)
            {
            }

            return -1;
        }

        #region Native reference

        /// <summary>
        /// Throws ObjectDisposedException whenever no native pointer is held, which covers an
        /// instance never passed to InitSelf and one whose handle was destroyed.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }

                return self;
            }
        }

        protected event Action Disposing;

        /// <summary>
        /// Takes a native pointer. With autoDestroy false, the finalizer is suppressed at once and
        /// CloseHandle later leaves the pointer in place, so Self still returns it after Dispose.
        /// </summary>
        protected void InitSelf(IntPtr nativeSelf, bool autoDestroy = true)
        {
            self = nativeSelf;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys the native object only when one is held and this instance owns it, then zeroes
        /// self so a second call does nothing.
        /// </summary>
        private void CloseHandle()
        {
            if (self == IntPtr.Zero || !autoDestroy)
            {
                return;
            }

            VoxSoundSystemFramework_Destruct(self);
            self = IntPtr.Zero;
        }

        /// <summary>
        /// Runs the cleanup and then suppresses the finalizer, so a disposed object never prints
        /// the warning below.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The public entry goes through the explicit interface implementation, so both routes
        /// share one path.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The Disposing event fires only when disposing is true, while CloseHandle runs whatever
        /// the argument; the disposed flag makes every later call return at once. Subclasses can
        /// override this to add their own cleanup.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                Disposing?.Invoke();
            }

            CloseHandle();
            disposed = true;
        }

        /// <summary>
        /// Runs only for instances that were never disposed and whose finalizer InitSelf did not
        /// suppress. It prints a warning and does not call Dispose2 or CloseHandle.
        /// </summary>
        ~VoxSoundSystemFramework()
        {
            Console.WriteLine("WARNING: Object of type VoxSoundSystemFramework was not disposed");
        }

        #endregion

        #region Native API

        /// <summary>
        /// The wrappers in this region pass calls straight to the native exports; none of them
        /// checks for headless runs.
        /// </summary>
        public static void Commit()
        {
            VoxSoundSystemFramework_Commit();
        }

        /// <summary>
        /// The static constructor passes NativeLogDelegate here, and the static field keeps the
        /// resulting function pointer valid.
        /// </summary>
        public static bool RegisterLogCallbacks(LogFunc logFunc)
        {
            return VoxSoundSystemFramework_RegisterLogCallbacks(logFunc);
        }

        public static bool RegisterFileSystemCallbacks(FileSystemOpenFileFunc fileSystemOpenFileFunc,
            FileSystemCloseFileFunc fileSystemCloseFileFunc, FileReadFunc fileReadFunc, FileWriteFunc fileWriteFunc,
            FileSeekFunc fileSeekFunc, FileTellFunc fileTellFunc, FileGetSizeFunc fileGetSizeFunc)
        {
            return VoxSoundSystemFramework_RegisterFileSystemCallbacks(fileSystemOpenFileFunc, fileSystemCloseFileFunc,
                fileReadFunc, fileWriteFunc, fileSeekFunc, fileTellFunc, fileGetSizeFunc);
        }

        public static bool RegisterTcpSocketCallbacks(TcpListenerCreateFunc tcpListenerCreateFunc,
            TcpListenerDestroyFunc tcpListenerDestroyFunc, TcpListenerListenFunc tcpListenerListenFunc,
            TcpListenerAcceptFunc tcpListenerAcceptFunc, TcpClientCloseFunc tcpClientCloseFunc,
            TcpClientIsConnectedFunc tcpClientIsConnectedFunc, TcpClientReadFunc tcpClientReadFunc,
            TcpClientWriteFunc tcpClientWriteFunc)
        {
            return VoxSoundSystemFramework_RegisterTcpSocketCallbacks(tcpListenerCreateFunc, tcpListenerDestroyFunc,
                tcpListenerListenFunc, tcpListenerAcceptFunc, tcpClientCloseFunc, tcpClientIsConnectedFunc,
                tcpClientReadFunc, tcpClientWriteFunc);
        }

        public static void SetEnabled([MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            VoxSoundSystemFramework_SetEnabled(enabled);
        }

        public static void Initialize()
        {
            VoxSoundSystemFramework_Initialize();
        }

        /// <summary>
        /// The int result comes unchanged from the native call.
        /// </summary>
        public static int InitializeVss()
        {
            return VoxSoundSystemFramework_InitializeVss();
        }

        /// <summary>
        /// CleanShutdown calls this before it closes the managed sockets.
        /// </summary>
        public static void Shutdown()
        {
            VoxSoundSystemFramework_Shutdown();
        }

        public static void SetAndroidJavaVM(IntPtr javaVM)
        {
            VoxSoundSystemFramework_SetAndroidJavaVM(javaVM);
        }

        public static void SetAndroidMainActivity(IntPtr androidMainActivity)
        {
            VoxSoundSystemFramework_SetAndroidMainActivity(androidMainActivity);
        }

        /// <summary>
        /// Converts the path to a native UTF-8 buffer, calls the native loader and frees the buffer
        /// right away, so the native side can use the string only during the call. The returned
        /// bank ID is what UnloadDataBank takes. Every wrapper below that passes a string in uses
        /// the same allocate, call and free pattern.
        /// </summary>
        public static uint LoadDataBank(string inBankFilePath)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativePath = marshaler.MarshalManagedToNative(inBankFilePath);
            uint bankId = VoxSoundSystemFramework_LoadDataBank(nativePath);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativePath);
            return bankId;
        }

        /// <summary>
        /// Takes an ID returned by LoadDataBank.
        /// </summary>
        public static void UnloadDataBank(uint inDataBankId)
        {
            VoxSoundSystemFramework_UnloadDataBank(inDataBankId);
        }

        /// <summary>
        /// Raw pointer form used by CreateContext, which supplies pinned addresses.
        /// </summary>
        protected static int CreateContext_private(IntPtr outContextID, IntPtr outGlobalActorID)
        {
            return VoxSoundSystemFramework_CreateContext_private(outContextID, outGlobalActorID);
        }

        protected static void DestroyContext_private(ulong inContextID)
        {
            VoxSoundSystemFramework_DestroyContext_private(inContextID);
        }

        /// <summary>
        /// Starts an action on an existing actor and returns the native playback ID;
        /// StartActionFromLabel discards that ID.
        /// </summary>
        public static ulong StartAction(string inActionGUID, ulong inActorID)
        {
            IntPtr nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActionGUID);
            ulong playbackId = VoxSoundSystemFramework_StartAction(nativeGuid, inActorID);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
            return playbackId;
        }

        /// <summary>
        /// Overload taking a position and a context ID instead of an actor ID; it reaches a
        /// separate native export and is the one StartVssAction uses.
        /// </summary>
        public static ulong StartAction(string inActionGUID, float x, float y, float z, ulong inContextID)
        {
            IntPtr nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActionGUID);
            ulong playbackId = VoxSoundSystemFramework_StartAction0(nativeGuid, x, y, z, inContextID);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
            return playbackId;
        }

        /// <summary>
        /// The four CreateActor overloads cover the combinations of an optional template GUID and
        /// an optional label, each reaching its own native export.
        /// </summary>
        public static ulong CreateActor(ulong inContextID)
        {
            return VoxSoundSystemFramework_CreateActor(inContextID);
        }

        public static ulong CreateActor(string inActorTemplateGUID, ulong inContextID)
        {
            IntPtr nativeTemplate = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActorTemplateGUID);
            ulong actorId = VoxSoundSystemFramework_CreateActor0(nativeTemplate, inContextID);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeTemplate);
            return actorId;
        }

        public static ulong CreateActor(ulong inContextID, string inActorLabel)
        {
            IntPtr nativeLabel = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActorLabel);
            ulong actorId = VoxSoundSystemFramework_CreateActor1(inContextID, nativeLabel);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeLabel);
            return actorId;
        }

        /// <summary>
        /// Two strings are converted, and both buffers are freed after the native call returns.
        /// </summary>
        public static ulong CreateActor(string inActorTemplateGUID, ulong inContextID, string inActorLabel)
        {
            IntPtr nativeTemplate = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActorTemplateGUID);
            IntPtr nativeLabel = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActorLabel);
            ulong actorId = VoxSoundSystemFramework_CreateActor2(nativeTemplate, inContextID, nativeLabel);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeTemplate);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeLabel);
            return actorId;
        }

        /// <summary>
        /// Takes an ID returned by one of the CreateActor overloads.
        /// </summary>
        public static void DestroyActor(ulong inActorId)
        {
            VoxSoundSystemFramework_DestroyActor(inActorId);
        }

        public static void SetActorPosition(ulong inActorID, float x, float y, float z)
        {
            VoxSoundSystemFramework_SetActorPosition(inActorID, x, y, z);
        }

        public static void SetActorDirection(ulong inActorID, float x, float y, float z)
        {
            VoxSoundSystemFramework_SetActorDirection(inActorID, x, y, z);
        }

        public static void SetActorVelocity(ulong inActorID, float x, float y, float z)
        {
            VoxSoundSystemFramework_SetActorVelocity(inActorID, x, y, z);
        }

        /// <summary>
        /// Raw pointer form used by CreateListener.
        /// </summary>
        protected static int CreateListener_private(IntPtr outListenerID, ulong inContextId)
        {
            return VoxSoundSystemFramework_CreateListener_private(outListenerID, inContextId);
        }

        protected static void DestroyListener_private(ulong inListenerId)
        {
            VoxSoundSystemFramework_DestroyListener_private(inListenerId);
        }

        public static void SetListenerPosition(ulong inListenerID, float x, float y, float z)
        {
            VoxSoundSystemFramework_SetListenerPosition(inListenerID, x, y, z);
        }

        /// <summary>
        /// Orientation takes a front vector and an up vector as separate components.
        /// </summary>
        public static void SetListenerOrientation(ulong inListenerID, float front_x, float front_y, float front_z,
            float up_x, float up_y, float up_z)
        {
            VoxSoundSystemFramework_SetListenerOrientation(inListenerID, front_x, front_y, front_z, up_x, up_y, up_z);
        }

        public static void SetListenerVelocity(ulong inListenerID, float x, float y, float z)
        {
            VoxSoundSystemFramework_SetListenerVelocity(inListenerID, x, y, z);
        }

        /// <summary>
        /// The three overloads send an int, a float or a string for the same label to separate
        /// native exports. Overload resolution picks by the value's static type, so a literal 1
        /// reaches the int version and 1f the float version.
        /// </summary>
        public static void SetVariable(string inVariableLabel, int inIntValue, ulong objectId)
        {
            IntPtr nativeLabel = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inVariableLabel);
            VoxSoundSystemFramework_SetVariable(nativeLabel, inIntValue, objectId);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeLabel);
        }

        public static void SetVariable(string inVariableLabel, float inFloatValue, ulong objectId)
        {
            IntPtr nativeLabel = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inVariableLabel);
            VoxSoundSystemFramework_SetVariable0(nativeLabel, inFloatValue, objectId);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeLabel);
        }

        public static void SetVariable(string inVariableLabel, string inStringValue, ulong objectId)
        {
            IntPtr nativeLabel = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inVariableLabel);
            IntPtr nativeValue = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inStringValue);
            VoxSoundSystemFramework_SetVariable1(nativeLabel, nativeValue, objectId);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeLabel);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeValue);
        }

        public static bool AddExposedInternalParameters(ulong inContactID, string inExposedObjectGUID, ulong inParametersMask)
        {
            IntPtr nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inExposedObjectGUID);
            bool added = VoxSoundSystemFramework_AddExposedInternalParameters(inContactID, nativeGuid, inParametersMask);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
            return added;
        }

        public static bool RemoveExposedInternalParameters(ulong inContactID, string inExposedObjectGUID, ulong inParametersMask)
        {
            IntPtr nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inExposedObjectGUID);
            bool removed = VoxSoundSystemFramework_RemoveExposedInternalParameters(inContactID, nativeGuid, inParametersMask);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
            return removed;
        }

        /// <summary>
        /// outValue must point to writable memory for the result; GetVssInternalParameterValue
        /// supplies the address of a float local.
        /// </summary>
        public static bool GetExposedInternalParameterValue(ulong inContactID, string inExposedObjectGUID, ulong inParameterId, IntPtr outValue)
        {
            IntPtr nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inExposedObjectGUID);
            bool found = VoxSoundSystemFramework_GetExposedInternalParameterValue(inContactID, nativeGuid, inParameterId, outValue);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
            return found;
        }

        public static int GetUserParametersCount()
        {
            return VoxSoundSystemFramework_GetUserParametersCount();
        }

        public static int GetUserParameterType(int index)
        {
            return VoxSoundSystemFramework_GetUserParameterType(index);
        }

        public static int GetUserParameterDefinition(int index)
        {
            return VoxSoundSystemFramework_GetUserParameterDefinition(index);
        }

        /// <summary>
        /// The native string is converted to a managed string; the native pointer is not released
        /// here.
        /// </summary>
        public static string GetUserParameterValue(int index)
        {
            IntPtr nativeValue = VoxSoundSystemFramework_GetUserParameterValue(index);
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(nativeValue);
        }

        /// <summary>
        /// value is converted like the other strings and freed after the call.
        /// </summary>
        public static void SetUserParameter(int definition, int type, string value)
        {
            IntPtr nativeValue = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
            VoxSoundSystemFramework_SetUserParameter(definition, type, nativeValue);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeValue);
        }

        public static int SuspendEngine()
        {
            return VoxSoundSystemFramework_SuspendEngine();
        }

        public static int ResumeEngine()
        {
            return VoxSoundSystemFramework_ResumeEngine();
        }

        public static int ResetDriver()
        {
            return VoxSoundSystemFramework_ResetDriver();
        }

        public static int AllowAudioRecording([MarshalAs(UnmanagedType.U1)] bool isAudioRecordingAllowed)
        {
            return VoxSoundSystemFramework_AllowAudioRecording(isAudioRecordingAllowed);
        }

        public static void SetSoundWhileUnfocused([MarshalAs(UnmanagedType.U1)] bool isAllowed)
        {
            VoxSoundSystemFramework_SetSoundWhileUnfocused(isAllowed);
        }

        public static bool GetSoundWhileUnfocused()
        {
            return VoxSoundSystemFramework_GetSoundWhileUnfocused();
        }

        /// <summary>
        /// Creates a sync reference for an action on an actor; the returned ID is what the Start,
        /// Pause, GetCursorPosition and Destroy calls below take.
        /// </summary>
        internal static ulong AudioSyncReferenceCreate(string inActionGUID, ulong inActorID)
        {
            IntPtr nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActionGUID);
            ulong referenceId = VoxSoundSystemFramework_AudioSyncReferenceCreate(nativeGuid, inActorID);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
            return referenceId;
        }

        internal static void AudioSyncReferenceStart(ulong audioSyncReferenceId)
        {
            VoxSoundSystemFramework_AudioSyncReferenceStart(audioSyncReferenceId);
        }

        internal static void AudioSyncReferencePause(ulong audioSyncReferenceId)
        {
            VoxSoundSystemFramework_AudioSyncReferencePause(audioSyncReferenceId);
        }

        internal static bool AudioSyncReferenceGetCursorPosition(ulong audioSyncReferenceId, IntPtr outCursorPosition, IntPtr outStatus)
        {
            return VoxSoundSystemFramework_AudioSyncReferenceGetCursorPosition(audioSyncReferenceId, outCursorPosition, outStatus);
        }

        /// <summary>
        /// Pins both out variables and seeds them with -1000000 and the ErrorUnknown status before
        /// the native call. If the native side leaves them untouched, the caller still gets those
        /// values together with the Boolean result.
        /// </summary>
        internal static bool AudioSyncReferenceGetCursorPosition(ulong audioSyncReferenceId, out double outCursorPosition, out int outStatus)
        {
            unsafe
            {
                fixed (double* pCursorPosition = &outCursorPosition)
                fixed (int* pStatus = &outStatus)
                {
                    *pCursorPosition = -1000000;
                    *pStatus = (int)AudioTrackGetCurrentPositionResult.AudioTrackGetCurrentPositionResult_ErrorUnknown;
                    return AudioSyncReferenceGetCursorPosition(audioSyncReferenceId, (IntPtr)pCursorPosition, (IntPtr)pStatus);
                }
            }
        }

        internal static void AudioSyncReferenceDestroy(ulong audioSyncReferenceId)
        {
            VoxSoundSystemFramework_AudioSyncReferenceDestroy(audioSyncReferenceId);
        }

        #endregion

        #region Native imports

        /// <summary>
        /// Every import binds to NativeVSSFramework with the Cdecl convention. Every Boolean return
        /// and parameter is marshaled as a single byte (U1), and strings cross as IntPtr to UTF-8
        /// buffers made by the wrappers.
        /// </summary>
        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_Destruct(IntPtr self);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_Commit", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_Commit();

        /// <summary>
        /// The delegate argument is turned by the runtime into a native function pointer; the
        /// static field holding the delegate keeps that pointer valid.
        /// </summary>
        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_RegisterLogCallbacks", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VoxSoundSystemFramework_RegisterLogCallbacks(LogFunc logFunc);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_RegisterFileSystemCallbacks", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VoxSoundSystemFramework_RegisterFileSystemCallbacks(FileSystemOpenFileFunc fileSystemOpenFileFunc,
            FileSystemCloseFileFunc fileSystemCloseFileFunc, FileReadFunc fileReadFunc, FileWriteFunc fileWriteFunc,
            FileSeekFunc fileSeekFunc, FileTellFunc fileTellFunc, FileGetSizeFunc fileGetSizeFunc);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_RegisterTcpSocketCallbacks", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VoxSoundSystemFramework_RegisterTcpSocketCallbacks(TcpListenerCreateFunc tcpListenerCreateFunc,
            TcpListenerDestroyFunc tcpListenerDestroyFunc, TcpListenerListenFunc tcpListenerListenFunc,
            TcpListenerAcceptFunc tcpListenerAcceptFunc, TcpClientCloseFunc tcpClientCloseFunc,
            TcpClientIsConnectedFunc tcpClientIsConnectedFunc, TcpClientReadFunc tcpClientReadFunc,
            TcpClientWriteFunc tcpClientWriteFunc);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetEnabled", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetEnabled([MarshalAs(UnmanagedType.U1)] bool enabled);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_Initialize", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_Initialize();

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_InitializeVss", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_InitializeVss();

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_Shutdown", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_Shutdown();

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetAndroidJavaVM", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetAndroidJavaVM(IntPtr javaVM);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetAndroidMainActivity", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetAndroidMainActivity(IntPtr androidMainActivity);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_LoadDataBank", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint VoxSoundSystemFramework_LoadDataBank(IntPtr inBankFilePath);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_UnloadDataBank", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_UnloadDataBank(uint inDataBankId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateContext_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_CreateContext_private(IntPtr outContextID, IntPtr outGlobalActorID);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_DestroyContext_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_DestroyContext_private(ulong inContextID);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_StartAction", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong VoxSoundSystemFramework_StartAction(IntPtr inActionGUID, ulong inActorID);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_StartAction0", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong VoxSoundSystemFramework_StartAction0(IntPtr inActionGUID, float x, float y, float z, ulong inContextID);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateActor", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong VoxSoundSystemFramework_CreateActor(ulong inContextID);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateActor0", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong VoxSoundSystemFramework_CreateActor0(IntPtr inActorTemplateGUID, ulong inContextID);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateActor1", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong VoxSoundSystemFramework_CreateActor1(ulong inContextID, IntPtr inActorLabel);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateActor2", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong VoxSoundSystemFramework_CreateActor2(IntPtr inActorTemplateGUID, ulong inContextID, IntPtr inActorLabel);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_DestroyActor", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_DestroyActor(ulong inActorId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetActorPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetActorPosition(ulong inActorID, float x, float y, float z);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetActorDirection", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetActorDirection(ulong inActorID, float x, float y, float z);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetActorVelocity", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetActorVelocity(ulong inActorID, float x, float y, float z);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateListener_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_CreateListener_private(IntPtr outListenerID, ulong inContextId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_DestroyListener_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_DestroyListener_private(ulong inListenerId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetListenerPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetListenerPosition(ulong inListenerID, float x, float y, float z);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetListenerOrientation", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetListenerOrientation(ulong inListenerID, float front_x, float front_y, float front_z, float up_x, float up_y, float up_z);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetListenerVelocity", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetListenerVelocity(ulong inListenerID, float x, float y, float z);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetVariable(IntPtr inVariableLabel, int inIntValue, ulong objectId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable0", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetVariable0(IntPtr inVariableLabel, float inFloatValue, ulong objectId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetVariable1(IntPtr inVariableLabel, IntPtr inStringValue, ulong objectId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AddExposedInternalParameters", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VoxSoundSystemFramework_AddExposedInternalParameters(ulong inContactID, IntPtr inExposedObjectGUID, ulong inParametersMask);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_RemoveExposedInternalParameters", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VoxSoundSystemFramework_RemoveExposedInternalParameters(ulong inContactID, IntPtr inExposedObjectGUID, ulong inParametersMask);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetExposedInternalParameterValue", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VoxSoundSystemFramework_GetExposedInternalParameterValue(ulong inContactID, IntPtr inExposedObjectGUID, ulong inParameterId, IntPtr outValue);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetUserParametersCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_GetUserParametersCount();

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetUserParameterType", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_GetUserParameterType(int index);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetUserParameterDefinition", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_GetUserParameterDefinition(int index);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetUserParameterValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VoxSoundSystemFramework_GetUserParameterValue(int index);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetUserParameter", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetUserParameter(int definition, int type, IntPtr value);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SuspendEngine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_SuspendEngine();

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_ResumeEngine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_ResumeEngine();

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_ResetDriver", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_ResetDriver();

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AllowAudioRecording", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VoxSoundSystemFramework_AllowAudioRecording([MarshalAs(UnmanagedType.U1)] bool isAudioRecordingAllowed);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetSoundWhileUnfocused", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_SetSoundWhileUnfocused([MarshalAs(UnmanagedType.U1)] bool isAllowed);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetSoundWhileUnfocused", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VoxSoundSystemFramework_GetSoundWhileUnfocused();

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferenceCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong VoxSoundSystemFramework_AudioSyncReferenceCreate(IntPtr inActionGUID, ulong inActorID);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferenceStart", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_AudioSyncReferenceStart(ulong audioSyncReferenceId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferencePause", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_AudioSyncReferencePause(ulong audioSyncReferenceId);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferenceGetCursorPosition", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VoxSoundSystemFramework_AudioSyncReferenceGetCursorPosition(ulong audioSyncReferenceId, IntPtr outCursorPosition, IntPtr outStatus);

        [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferenceDestroy", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VoxSoundSystemFramework_AudioSyncReferenceDestroy(ulong audioSyncReferenceId);

        #endregion

        #region Callback types

        /// <summary>
        /// Callback signatures that the native library calls through; file and socket handles are
        /// opaque IntPtr values chosen on the managed side.
        /// </summary>
        public delegate int FileGetSizeFunc(IntPtr file);

        public delegate int FileReadFunc(IntPtr file, IntPtr outBuffer, uint readSize);

        public delegate int FileSeekFunc(IntPtr file, int offset, int seekMode);

        public delegate void FileSystemCloseFileFunc(IntPtr file);

        public delegate IntPtr FileSystemOpenFileFunc(string filename, int openMode);

        public delegate int FileTellFunc(IntPtr file);

        public delegate int FileWriteFunc(IntPtr file, IntPtr inBuffer, uint writeSize);

        public delegate void LogFunc(string tag, LogLevel errorLevel, string message);

        /// <summary>
        /// Native log severities; NativeLog maps them onto the engine's log levels.
        /// </summary>
        public enum LogLevel
        {
            Invalid = -1,
            Debug = 0,
            Info = 1,
            Warning = 2,
            Error = 3,
            Fatal = 4,
            None = 5,
        }

        public delegate void TcpClientCloseFunc(IntPtr tcpClient);

        /// <summary>
        /// The Boolean result returns to native code as one byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool TcpClientIsConnectedFunc(IntPtr tcpClient);

        public delegate int TcpClientReadFunc(IntPtr tcpClient, IntPtr outBuffer, uint readSize);

        public delegate int TcpClientWriteFunc(IntPtr tcpClient, IntPtr inBuffer, uint writeSize);

        public delegate IntPtr TcpListenerAcceptFunc(IntPtr tcpListener);

        /// <summary>
        /// Returns the handle that every other listener callback receives.
        /// </summary>
        public delegate IntPtr TcpListenerCreateFunc();

        public delegate void TcpListenerDestroyFunc(IntPtr tcpListener);

        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool TcpListenerListenFunc(IntPtr tcpListener, string host, int port);

        #endregion
    }
}
