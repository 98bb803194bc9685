/*
 * Declares how a storage component built on encryptable local storage must load and save the state
 * of IPermanentComponent objects.
 */
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Components
{
    public abstract class PermanentComponentStorage : EncryptableLocalStorageComponent
    {
        public abstract void Deserialize(IPermanentComponent component);
        public abstract void Serialize(IPermanentComponent component);
    }
}
