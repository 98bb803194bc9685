/*
 * Loads one local-storage entry into Value when constructed. On Dispose it writes the entry back,
 * removes it or leaves it alone, as DisposeAction chooses, with SetAndSave as the default.
 * Intended for a using block: read the entry, change Value, and let Dispose persist it.
 */
using System;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;

namespace Game.Utils
{
    public class LocalStorageAccessor<T> : IDisposable
        where T : new()
    {
        public readonly string Key;
        public T Value { get; set; }

        public LocalStorageAction DisposeAction { get; set; } = LocalStorageAction.SetAndSave;

        public LocalStorageAccessor(string key, T defaultValue = default(T))
        {
            // For reference types, a null default is replaced by a new T so Get receives a usable
            // fallback; for non-nullable value types this check never fires.
            if(defaultValue == null)
            {
                defaultValue = new T();
            }
            Key = key;
            Value = GameApplication.Instance.World.GetLocalStorage().Get<T>(Key, defaultValue);
        }

        public void Dispose()
        {
            // The Set and Remove cases skip the Save call that the AndSave cases make. Value is
            // converted with JToken.FromObject when it is written.
            switch (DisposeAction)
            {
                case LocalStorageAction.Set:
                    GameApplication.Instance.World.GetLocalStorage().Set(Key, JToken.FromObject(Value));
                    break;

                case LocalStorageAction.SetAndSave:
                    GameApplication.Instance.World.GetLocalStorage().Set(Key, JToken.FromObject(Value));
                    GameApplication.Instance.World.GetLocalStorage().Save();
                    break;

                case LocalStorageAction.Remove:
                    GameApplication.Instance.World.GetLocalStorage().Remove(Key);
                    break;

                case LocalStorageAction.RemoveAndSave:
                    GameApplication.Instance.World.GetLocalStorage().Remove(Key);
                    GameApplication.Instance.World.GetLocalStorage().Save();
                    break;

                case LocalStorageAction.Ignore:
                    break;
            }
        }
    }
}
