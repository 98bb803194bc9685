/*
 * Empty abstract base from which the save-data classes here derive.
 */
using Newtonsoft.Json;

namespace Game.SaveData
{
    public abstract class BaseSaveData
    {
    }
}
