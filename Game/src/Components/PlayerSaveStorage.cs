/*
 * Keeps the player's save as one JSON object in memory, with one section per permanent component
 * keyed by its serialized name, and writes it through the base storage under the name PlayerSave.
 * Components are serialized into that object and flushed on level start, on stop, after the Hestia
 * event when its time conditions hold, and on demand for snapshots or server requests.
 * Serialization runs only after the deferred load action has fired, while DisableSerialize is off
 * and the save version matches. A save received from the server replaces the local object, is
 * flushed to file, and triggers a game restart for profile reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Narrative;
using Game.Online;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using static Ixtarex.Engine.World;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MessageJsonParam = Game.Online.MessageJsonParam;
using Path = System.IO.Path;

namespace Game.Components
{
    [Component("Components/PlayerSaveStorage", isAbstract: false)]
    public class PlayerSaveStorage : PermanentComponentStorage
    {
        public override string FileName => "PlayerSave";

        /// <summary>
        /// True both before any data exists and after the object has been emptied.
        /// </summary>
        public bool Empty => mData == null || mData.Count == 0;

        public string RawSaveData => mData.ToString();

        /// <summary>
        /// Toggles serialization of data structures. Activate this when receiving a save from server to ensure the save
        /// is not overwritten in local memory BEFORE it's flushed to a file.
        /// </summary>
        [TemplateIgnore(true)]
        public bool DisableSerialize { get; set; }

        /// <summary>
        /// Becomes true once the action posted in OnPostStart has run. DeleteProgress swaps in a
        /// fresh action, which makes this false again.
        /// </summary>
        public bool IsLoaded => OnSaveLoaded.IsInvoked;

        public DeferredAction OnSaveLoaded { get; set; } = new DeferredAction();

        public event Action OnServerSaveReceived;

        [TemplateIgnore(true)]
        public Time LastSaveTime { get; set; }

        public PlayerSaveStorage()
        {
            // Assigns process-wide Newtonsoft defaults, so JsonConvert and JToken calls made
            // without explicit settings use these converters, including the PopulateObject and
            // JToken.FromObject calls below.
            JsonConvert.DefaultSettings = CreateDefaultSettings;
        }

        public override void OnStart()
        {
            base.OnStart();
            World.GetGlobalComponent<EventManager>().OnLevelStarted += OnLevelStarted;
            World.GetGlobalComponent<EventManager>().OnAfterHestiaApplied += OnAfterHestiaApplied;
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            // Posting delays marking the save loaded until the context runs the callback, so
            // CanSerialize stays false for the rest of start-up.
            World.Context.Post(() => OnSaveLoaded.Invoke());
        }

        private JsonSerializerSettings CreateDefaultSettings()
        {
            var converters = new List<JsonConverter>
            {
                new Game.Utils.JsonConverters.Vector2Converter(),
                new Game.Utils.JsonConverters.Vector3Converter(),
                new Utils.JsonConverters.InventoryItemConverter(),
                new Utils.JsonConverters.InboxMessageConverter(),
                new Utils.JsonConverters.QuestConverter(),
                new Utils.JsonConverters.DateTimeOffsetJsonConverter(),
                new Utils.JsonConverters.PintConverter(),
                new Utils.JsonConverters.SocialEventConverter(),
            };

            // Each converter is wrapped in LoggedConverter. Replace makes PopulateObject build new
            // lists and objects instead of reusing existing ones, so deserializing into a live
            // component does not append saved items to what it already holds.
            var settings = new JsonSerializerSettings()
            {
                Converters = converters.Select(
                    c => new Utils.JsonConverters.LoggedConverter(c)
                ).ToList<JsonConverter>(),
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
         
            return settings;
        }

        private void OnAfterHestiaApplied()
        {
            // && binds before ||, so this saves when online with a dirty time token, or whenever
            // more than 5 seconds have passed since the last save. For example, a last save at 10
            // s and a total time of 16 s gives 6 s, which saves.
            if (World.GetGlobalComponent<EasyOnlineComponent>() is EasyOnlineComponent onlineComponent
                && World.GetGlobalComponent<PlayerSave>() is PlayerSave playerSave
                && (onlineComponent.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE && playerSave.IsTimeTokenDirty 
                    || (World.TotalTime - LastSaveTime) > Time.FromSeconds(5)))
            {
                LastSaveTime = World.TotalTime;
                SerializeAll();
            }
        }

        /// <summary>
        /// Save current cached data structures to file.
        /// </summary>
        public override void OnStop()
        {
            // Serializing before unsubscribing and before base.OnStop lets the final component
            // state reach the file.
            SerializeAll();

            World.GetGlobalComponent<EventManager>().OnLevelStarted -= OnLevelStarted;
            World.GetGlobalComponent<EventManager>().OnAfterHestiaApplied -= OnAfterHestiaApplied;

            base.OnStop();
        }

        private void OnLevelStarted()
        {
            SerializeAll();
        }

        /// <summary>
        /// Serializes all <see cref="IPermanentComponent"/>s in the World and flushes all the data to a file.
        /// </summary>
        public bool SerializeAll()
        {
            // When CanSerialize fails, nothing is serialized or flushed.
            if (CanSerialize())
            {
                IEnumerable<IPermanentComponent> permanentComponents = World.Root.AllComponents.OfType<IPermanentComponent>();
                List<IPermanentComponent> notStartedComponents = permanentComponents.Where(c => !c.IsStarted).ToList();

                if (notStartedComponents.Any())
                {
                    string notStartedComponentNames = string.Join(", ", notStartedComponents.Select(c => c.SerializedName));
                    string errorMessage = "Trying to serialize while one or more components are not yet started: " + notStartedComponentNames;
                }

                foreach (IPermanentComponent permanentComponent in permanentComponents)
                {
                    Serialize(permanentComponent);
                }

                // Flushed once after every section is set, not once per component.
                FlushToFile();
            }

            // Returns IsLoaded, not whether anything was written, so the result can be true even
            // when DisableSerialize or a version mismatch skipped the work.
            return IsLoaded;
        }

        public override bool Save()
        {
            // WARNING!
            // Do not serialize the rest of the save using this method! It's very slow!
            return false;
        }

        /// <summary>
        /// Save what's already serialized in memory to file, it won't serialize the Components.
        /// </summary>
        public bool FlushToFile()
        {
            return base.Save();
        }

        private bool SaveRawData(JObject data)
        {
            // Replaces the whole in-memory object before flushing; no component is serialized.
            mData = data;
            return FlushToFile();
        }

        private void ClearSaveInMemory()
        {
            // Clear all serialized PermanentComponents
            foreach (IPermanentComponent permanentComponent in World.Root.AllComponents.OfType<IPermanentComponent>())
            {
                // Resets each component's own data; mData itself is not touched here.
                permanentComponent.Clear();
            }
        }

        public JToken GetSaveSnapshot()
        {
            if (IsLoaded)
            {
                SerializeAll();
                // The deep clone keeps callers from altering the live save object.
                return mData.DeepClone();
            }

            return null;
        }
        
        public string SaveAsString()
        {
            if (IsLoaded)
            {
                SerializeAll();
                return mData.ToString();
            }

            return string.Empty;
        }

        [Debug("Debug")]
        public static void ResetPlayerProgress()
        {
            TypedNetworkMessage<object>.Send(ENetworkMessageType.CHEAT_RESET_PROFILE, 0);
            PlayerSaveStorage playerSaveStorage = GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>();

            // Removes the file and photos and resets memory before the restart event reloads the
            // profile.
            playerSaveStorage.DeleteProgress(true);
            playerSaveStorage.mData = new JObject();

            var eventArgs = new GameRestartEventArgs
            {
                RestartCause = EventManager.GameRestartCause.ProfileReload
            };
            GameApplication.Instance.World.GetGlobalComponent<EventManager>().OnGameRestart?.Invoke(eventArgs);
        }

        public void DeleteProgress(bool deletePictures = false)
        {
            if (SaveStream.Exists(FileName))
            {
                File.Delete(System.IO.Path.Combine(GlfStream.SavePath, FileName));
            }

            if (deletePictures)
            {
                // The "*" id yields a wildcard file name, so every matching file in the photo
                // directory is deleted.
                string filePath = NarrativePhotoData.GetPhotoPathForNarrativeId("*");
                foreach (string file in Directory.EnumerateFiles(System.IO.Path.GetDirectoryName(filePath), System.IO.Path.GetFileName(filePath)))
                {
                    File.Delete(file);
                }
            }

            // A fresh action makes IsLoaded false, which blocks serialization until it is invoked.
            OnSaveLoaded = new DeferredAction();
            ClearSaveInMemory();
            mData = new JObject();
        }

        public void OnSaveReceived(NetworkMessage msg)
        {
            // Declared before assignment so the lambda can unsubscribe itself from LoadedScene.
            EventHandler<Ixtarex.Engine.World.LoadingEventArgs> onSceneLoaded = null;
            onSceneLoaded = (sender, e) =>
            {
                FirebaseCrashlytics.Instance.Log("Save received from server");

                GameApplication.Instance.World.Context.Post(() =>
                {
                    FirebaseCrashlytics.Instance.Log("Context Post: Save received from server");

                    // Unsubscribes inside the posted action, so the handler runs once per received
                    // save.
                    World.LoadedScene -= onSceneLoaded;
                    TypedNetworkMessage<object>.Send(ENetworkMessageType.USER_SAVE_ACK, 0, msg.Index);

                    // If both uuids are missing they compare equal, so photos are kept.
                    string currentProfileUuid = mData["PlayerSave"]?.Value<string>("uuid");
                    JToken save = ((MessageJsonParam)msg).Value;
                    string newProfileUuid = save["PlayerSave"]?.Value<string>("uuid");

                    // UUID doesn't match: new player or new device, discard the local save and use the received save
                    DeleteProgress(currentProfileUuid != newProfileUuid);

                    // The as cast gives null when the message value is not a JSON object.
                    SaveRawData(save as JObject);
                    // Serialization is re-enabled only after the received save has been written to
                    // file.
                    DisableSerialize = false;
                    
                    World.GetGlobalComponent<MessageDispatcherComponent>().ClearCachedMessages();

                    OnServerSaveReceived?.Invoke();

                    var eventArgs = new GameRestartEventArgs
                    {
                        RestartCause = EventManager.GameRestartCause.ProfileReload
                    };
                    World.GetGlobalComponent<EventManager>().OnGameRestart?.Invoke(eventArgs);
                });
            };

            // While a level restarts or the main menu loads, handling waits for the next loaded
            // scene; otherwise it runs now with null event args.
            if (World.PlayMode == PlayMode.RestartingLevel || MainMenuLogic.IsLoading)
            {
                World.LoadedScene += onSceneLoaded;
            }
            else
            {
                onSceneLoaded(this, null);
            }
        }

        public void NeedOfflineSaveMessageHandler(NetworkMessage msg)
        {
            bool success = SerializeAll();
            if (success)
            {
                // References mData itself rather than a clone.
                JToken localSave = mData; // Straight copy

                TypedNetworkMessage<JToken>.Send(
                    ENetworkMessageType.USER_SAVE,
                    localSave, 
                    msg.Index
                );
            }
            else
            {
                // May happen if Firebase is enabled but local save is busy loading
            }
        }

        public override void Deserialize(IPermanentComponent component)
        {
            // On a version mismatch the component keeps its current data and OnAfterDeserialize is
            // not called.
            if (World.GetGlobalComponent<PlayerSave>().IsVersionMatch)
            {
                // A null result means this component has no saved section yet, and its data is
                // left unchanged.
                JObject saveObject = Get(component.SerializedName, (JObject)null);
                if (saveObject != null)
                {
                    // Even if an object is memory, it will be repopulated!
                    JsonConvert.PopulateObject(saveObject.ToString(), component.PermanentData);

                    // Runs only when a saved section existed for this name.
                    component.OnAfterDeserialize();
                }
            }
        }

        public override void Serialize(IPermanentComponent component)
        {
            if (CanSerialize())
            {
                // OnBeforeSerialize runs first so components can fold pending state, such as
                // PlayTime's unsaved seconds, into PermanentData before it is converted.
                component.OnBeforeSerialize();
                // Overwrites the component's whole section under its serialized name.
                Set(component.SerializedName, JToken.FromObject(component.PermanentData));
            }
        }

        private bool CanSerialize()
        {
            // All three must hold: the load action has fired, serialization is not disabled, and
            // the save version matches.
            return IsLoaded && !DisableSerialize && World.GetGlobalComponent<PlayerSave>().IsVersionMatch;
        }

        /// <summary>
        /// Takes a JSON path into the save object; a path that matches nothing yields null.
        /// </summary>
        public JToken GetToken(string token) => mData.SelectToken(token);
    }
}
