/*
 * Holds a list of tile types with counts, each defaulting to one, plus a template path string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Game.Scripts.SurpriseContainer
{
    public class SurpriseContainerData
    {
        public List<TileTypes> SurpriseTypes { get; set; }

        public string SurpriseContainerTemplatePath { get; set; }

        public class TileTypes
        {
            public string TileType { get; set; }

            public int Count { get; set; } = 1;
        }
    }
}
