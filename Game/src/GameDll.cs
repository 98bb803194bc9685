/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
using Newtonsoft.Json;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.DataTables;

namespace Game
{
    public class GameDll
    {
        public GameDll() { }
    }
}
