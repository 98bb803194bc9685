/*
 * Raises OnActivate for each character the map shows, passing the character and those of its
 * materials loaded from the character shader file. The shader's material file name is resolved
 * once in the constructor and compared by equality. The event fires even when no material matches.
 * Dispose detaches from the map, and only characters shown after construction are seen.
 */
using Game.Components.CampaignMap;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Linq;

namespace Game.Grayout.ErasingStrategies
{
    public class CharacterStrategy : IGrayoutErasingStrategy, IDisposable
    {
        private const string kCharacterBdaeFileName = "Shaders/Character.bdae";

        public event EventHandler<EraseEventArgs> OnActivate;

        private readonly Map map;
        private readonly string characterMaterialFileName;

        public CharacterStrategy(Map map)
        {
            this.map = map;
            characterMaterialFileName = GrayoutUtils.BdaeFileNameToMaterialFileName(kCharacterBdaeFileName);

            map.OnCharacterShown += MapCharacterShown;
        }

        public virtual void Dispose()
        {
            map.OnCharacterShown -= MapCharacterShown;
        }

        private void MapCharacterShown(GameObject characterObject, GameObject parentNode)
        {
            // A lazy query; EraseEventArgs evaluates it into a list when built.
            var materials = characterObject.AllComponents
                .OfType<IMaterialProvider>()
                .SelectMany(mp => mp.Materials)
                .Where(material => material.FileName == characterMaterialFileName);

            OnActivate?.Invoke(this, new EraseEventArgs(characterObject, materials));
        }
    }
}
