/*
 * Tracks, per tile index, a flyer, the tile it will carry and the tile it replaces, for a
 * tile-generating skill. Slots are filled in steps: flyers are added, tiles to replace are
 * registered, and tiles to place are generated through the global TileSpawner. The construction
 * call turns the spawner generator's cached tile data off. Generating the last missing tile turns
 * it on. Dispose destroys the generated tiles and turns it off again.
 */
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Spawning;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;

namespace Game.Characters.Animators.Decoration.FlyerPowerupGeneration
{
    public struct FlyerGameObjects
    {
        public GameObject Flyer { get; set; }
        public GameObject TileToPlace { get; set; }
        public GameObject TileToReplace { get; set; }
    }

    public class FlyerGameObjectsManager : IDisposable
    {
        public FlyerGameObjectsManager(GenerateTileSkill generateTileSkill, int count)
        {
            this.generateTileSkill = generateTileSkill;
            tileSpawner = GameApplication.Instance.World.GetGlobalComponent<TileSpawner>();
            // One slot per tile index; count fixes how many flyers and tiles this manager can
            // hold.
            allFlyerGameObjects = new FlyerGameObjects[count];
            SetTileGeneratorUseCachedTileData(false);
        }

        public void Dispose()
        {
            allFlyerGameObjects.ForEach(flyerGameObjects => flyerGameObjects.TileToPlace.Destroy());
            SetTileGeneratorUseCachedTileData(false);
        }

        public void AddFlyer(GameObject flyer)
        {
            var index = allFlyerGameObjects.FindIndex(item => item.Flyer == null);
            // Assigning through the array index writes into the stored struct itself; copying the
            // element to a local first would lose the change.
            allFlyerGameObjects[index].Flyer = flyer;
        }

        public void AddTileToReplace(GameObject tileToReplace, int tileIndex) =>
            allFlyerGameObjects[tileIndex].TileToReplace = tileToReplace;

        public void GenerateTileToPlace(int tileIndex)
        {
            var tileToPlaceTemplateName = GetTileToPlaceTemplateName(tileIndex);
            var tileToPlace = GenerateTileGameObject(tileToPlaceTemplateName);

            allFlyerGameObjects[tileIndex].TileToPlace = tileToPlace;
            // The caching flag is set only once the last slot receives its tile, so every earlier
            // call in the batch leaves it off.
            if (IsAllTileToPlaceGenerated())
            {
                SetTileGeneratorUseCachedTileData(true);
            }
        }

        public void SetTileToPlaceRigidbodyEnabled(int tileIndex, bool isEnabled = true) =>
            SetGameObjectRigidbodyEnabled(allFlyerGameObjects[tileIndex].TileToPlace, isEnabled);

        public void ChildTileToPlaceToFlyer(int tileIndex, string parentName, Vector3 parentScale)
        {
            var flyerGameObjects = allFlyerGameObjects[tileIndex];
            var newParent = flyerGameObjects.Flyer.GetChildByName(parentName, true);
            newParent.LocalScale = parentScale;
            flyerGameObjects.TileToPlace.Parent = newParent;
        }

        /// <summary>
        /// Without a skill, or with no name from it, string.Empty is handed on as the template
        /// name.
        /// </summary>
        private string GetTileToPlaceTemplateName(int tileIndex) =>
            generateTileSkill?.GetTemplateName(tileIndex) ?? string.Empty;

        private GameObject GenerateTileGameObject(string templateName) =>
            tileSpawner.GenerateTileByTemplateOrTableName(templateName, true);

        private void SetGameObjectRigidbodyEnabled(GameObject gameObject, bool isEnabled)
        {
            var rigidBody2D = gameObject.GetComponent<RigidBody2D>();
            if (rigidBody2D != null)
            {
                rigidBody2D.Enabled = isEnabled;
            }
        }

        private bool IsAllTileToPlaceGenerated() => allFlyerGameObjects.None(flyerGameObjects => flyerGameObjects.TileToPlace == null);

        /// <summary>
        /// The flag lives on the shared spawner's TileGenerator, so while it is set it applies to
        /// any other tile generation through that spawner.
        /// </summary>
        private void SetTileGeneratorUseCachedTileData(bool useCachedTileData) => tileSpawner.TileGenerator.UseCachedTileData = useCachedTileData;

        private readonly FlyerGameObjects[] allFlyerGameObjects;
        private readonly TileSpawner tileSpawner;
        private readonly GenerateTileSkill generateTileSkill;
    }
}
