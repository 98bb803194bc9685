/*
 * Initializes a flower bed from level editor data. The editor data is stored on the Data object,
 * and then that property and the tile's local position are marked as overridden. Both steps need
 * Data and TileGameObject to be set, and Initialize does nothing when either one is null.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Scripts.FlowerBed
{
    [Component("Scripts/FlowerBed/Initializer", false)]
    public class Initializer : Component
    {
        public Data Data { get; set; }
        public GameObject TileGameObject { get; set; }

        [Verb, Exposed]
        public void Initialize(LevelEditorData levelEditorData)
        {
            if (Validate())
            {
                Data.LevelEditorData = levelEditorData;
                // Marking runs only after the data has been stored, so the overridden
                // LevelEditorData flag covers the new value.
                SetPropertiesOverriden();
            }
        }

        private bool Validate()
        {
            var validator = new Validator()
            {
                FileName = "FlowerBed.Initializer",
                ValidateTargets = new [] 
                {
                    new NullValidateTarget{ Target = Data, TargetName = "Data" },
                    new NullValidateTarget{ Target = TileGameObject, TargetName = "TileGameObject" },
                }
            };

            return validator.ValidateAndLogAssert();
        }

        private void SetPropertiesOverriden()
        {
            // This checks again, so the method still guards its own use of Data and
            // TileGameObject.
            if (Validate())
            {
                Data.SetPropertyOverriden("LevelEditorData", true);
                TileGameObject.SetPropertyOverriden("LocalPosition", true);
            }
        }
    }
    
    /// <summary>
    /// Editor-supplied settings for a flower bed, holding its butterfly count.
    /// </summary>
    public class LevelEditorData
    {
        public int ButterfliesCount { get; set; }
    }
}
