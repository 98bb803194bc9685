/*
 * Base for components whose state lives in a save-data object that the global
 * PermanentComponentStorage restores and stores. OnStart runs the base start first and then loads
 * the data. OnStop saves the data before the base stop runs. The constructor and Clear both
 * install a fresh default TSaveData.
 */
using Game.SaveData;
using Ixtarex.Templates;
using Newtonsoft.Json;

namespace Game.Components
{
    public abstract class PermanentComponent<TSaveData> : Component, IPermanentComponent
        where TSaveData : BaseSaveData, new()
    {
        [TemplateIgnore(true)]
        [JsonProperty]
        public BaseSaveData PermanentData { get; set; }

        bool IPermanentComponent.IsStarted => Started;

        public virtual string SerializedName => GetType().Name;

        /// <summary>
        /// Typed view of PermanentData. It is null if PermanentData holds an object that is not a
        /// TSaveData.
        /// </summary>
        public TSaveData SaveData => PermanentData as TSaveData;

        public PermanentComponent()
        {
            PermanentData = new TSaveData();
        }

        public override void OnStart()
        {
            base.OnStart();
            World.GetGlobalComponent<PermanentComponentStorage>().Deserialize(this);
        }

        public override void OnStop()
        {
            World.GetGlobalComponent<PermanentComponentStorage>().Serialize(this);
            base.OnStop();
        }

        public void Clear()
        {
            PermanentData = new TSaveData();
        }

        public virtual void OnAfterDeserialize()
        {

        }

        public virtual void OnBeforeSerialize()
        {
        }
    }
}
