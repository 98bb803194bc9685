/*
 * Component with persistent BaseSaveData and hooks around serialization. Under OptIn, Json.NET
 * serializes only the members explicitly marked for it.
 */
using Game.SaveData;
using Newtonsoft.Json;

namespace Game.Components
{
    [JsonObject(MemberSerialization.OptIn)]
    public interface IPermanentComponent
    {
        BaseSaveData PermanentData { get; set; }
        string SerializedName { get; }
        bool IsStarted { get; }
        void OnAfterDeserialize();
        void OnBeforeSerialize();
        void Clear();
    }
}
