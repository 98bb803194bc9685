/*
 * Keeps a list of symbol colours and an area position in a data container, filling it from given
 * data or from randomly drawn spawnable ball colours. Each read and write of that record first
 * runs Validate, which logs an assert and fails when the container's data or the area object is
 * null. The container must therefore already hold data before any Init call can store new data.
 * Each stored write replaces the whole record and then marks the data and the tile and area
 * positions as overridden. On start, a record flagged as random gets new colours, with the same
 * count and the same area position.
 */
using Game.DataTables;
using Game.Scripts.Spawning;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using static Ixtarex.Engine.Component;
using static Game.Utils.BallColorUtils;
using Logger = Ixtarex.Util.Logger;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/SymbolInitializer")]
    public class Initializer : Component, IFastAccess
    {
        /// <summary>
        /// Owns the stored record; if it or its Data is null, nothing can be read through Data or
        /// written to it.
        /// </summary>
        public DataContainer DataContainer { get; set; }
        public GameObject AreaGameObject { get; set; }
        public GameObject TileGameObject { get; set; }
        Data Data 
        {
            // Returns null when validation fails; callers that dereference Data then throw.
            get => Validate() ? DataContainer.Data : null;
            set
            {
                if (Validate())
                {
                    DataContainer.Data = value;
                    // Only a validated assignment marks the properties as overridden.
                    SetPropertiesOverriden();
                }
            }
        }

        public override void OnStart()
        {
            // Throws when Data is null, since Data returns null on a failed check.
            if (Data.HasRandomSymbolColors)
            {
                InitWithRandomSymbols();
            }
        }

        [Verb]
        [Exposed]
        public void SetPropertiesOverriden()
        {
            DataContainer.SetPropertyOverriden(nameof(DataContainer.Data), true);
            // Validate does not check TileGameObject, so it has to be set before any write that
            // passes validation reaches this call.
            TileGameObject.SetPropertyOverriden(nameof(GameObject.LocalPosition), true);
            AreaGameObject.SetPropertyOverriden(nameof(GameObject.LocalPosition), true);
        }

        [Exposed]
        [Verb]
        public void InitAreaFromData()
        {
            if (Validate())
            {
                // Copies the stored position onto the area object, so the area object moves only
                // after data holding that position has been stored.
                AreaGameObject.WorldPosition = Data.AreaWorldPosition;
            }
        }

        [Exposed]
        [Verb]
        public void InitData(Data data)
        {
            Data = data;
        }

        [Exposed]
        [Verb]
        public void InitWithRandomSymbolsData()
        {
            // Keeps only the colour count and leaves each entry at BallColor's default value; for
            // example, 4 colours give 4 default entries. AreaWorldPosition is not set here, so the
            // stored area position is lost.
            Data dataBeforeShuffle = new Data
            {
                SymbolColors = new BallColor[Data.SymbolColors.Count].ToList(),
                HasRandomSymbolColors = true
            };
            Data = dataBeforeShuffle;
        }

        [Verb]
        [Exposed]
        public void InitWithFourRandomSymbols()
        {
            // Always four colours, whatever the current data holds.
            Data = CreateDataWithRandomSymbolColors(4);
        }


        [Exposed]
        [Verb]
        public void InitWithRandomSymbols()
        {
            // Rolls as many new colours as the current data holds, e.g. 3 symbols give 3 new
            // random colours.
            InitWithRandomSymbols(Data.SymbolColors.Count);
        }

        [Verb]
        [Exposed]
        public void InitWithRandomSymbols(int count)
        {
            Data = CreateDataWithRandomSymbolColors(count);
        }

        Data CreateDataWithRandomSymbolColors(int count)
        {
            List<BallColor> colors = GetRandomSymbolColors(count);
            Data data = new Data 
            { 
                SymbolColors = colors, 
                HasRandomSymbolColors = true, 
                AreaWorldPosition = Data?.AreaWorldPosition ?? Vector3.Zero 
            };
            return data;
        }

        List<BallColor> GetRandomSymbolColors(int count)
        {
            List<BallColor> colors = new List<BallColor>();
            // Each colour is drawn on its own, so duplicates are possible; a count of zero or less
            // gives an empty list.
            for (int i = 0; i < count; i++)
            {
                BallColor ballColor = GetSpawnableBallColor();
                colors.Add(ballColor);
            }
            return colors;
        }

        BallColor GetSpawnableBallColor()
        {
            ItemData itemData = SpawningPointHelper.GetSpawnableItemData();
            // The spawnable item's id is read as a tag name to find its ball colour.
            BallColor ballColor = BallColorUtils.GetBallColorByTagName(itemData?.Id);
            return ballColor;
        }
        
        bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = "TagNameController",
                ValidateTargets = new NullValidateTarget[]
                {
                    new NullValidateTarget { Target = DataContainer?.Data, TargetName = nameof(Data) },
                    new NullValidateTarget { Target = AreaGameObject, TargetName = nameof(AreaGameObject) }
                }
            };
            // False if either target is null; this result decides whether Data can be read or
            // written.
            return validator.ValidateAndLogAssert();
        }
    }

    [Serialize]
    public class Data
    {
        public List<BallColorUtils.BallColor> SymbolColors { get; set; }
        public bool HasRandomSymbolColors { get; set; }

        /// <summary>
        /// Written to the area object by InitAreaFromData.
        /// </summary>
        public Vector3 AreaWorldPosition { get; set; }
    }
}
