/*
 * Copies level editor data onto the bush component and flags two properties as overridden through
 * the templates API: the bush's LevelEditorData and the game object's LocalPosition.
 */
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Scripts.RaspberryBush
{
    public class Initializer
    {
        public RaspberryBush LevelEditorDataTemplatable { get; set; }
        public GameObject LocalPositionTemplatable { get; set; }

        public void Initialize(LevelEditorData levelEditorData)
        {
            LevelEditorDataTemplatable.LevelEditorData = levelEditorData;
            LevelEditorDataTemplatable.SetPropertyOverriden(nameof(RaspberryBush.LevelEditorData), true);

            // LocalPosition is only flagged here, not assigned, so its value must already be on
            // the object.
            LocalPositionTemplatable.SetPropertyOverriden(nameof(GameObject.LocalPosition), true);
        }
    }
}
