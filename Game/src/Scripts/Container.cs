using System.Linq;
using Game.Scripts.BoardElements;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using System.Collections.Generic;
using Game.Scripts.TileGenerators;
using Game.Tracking;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.DataTables;
using Game.Components;

namespace Game.Scripts
{
    [Component("Scripts/Container", false)]
    public class Container : Component, ICollectable, IReleaseable
    {
        public enum ContainerType
        {
            Fixed,
            Generator,
            SharedGenerator,
            LevelBasedSpawner,
            ObjectiveBased,
            RealObjectHolder
        }

        private List<string> attachmentTemplates;

        protected Level level;
        protected Tile tile;
        
        ///<summary>Type of the container</summary>
        public ContainerType Type { get; set; } = ContainerType.Fixed;

        /// <summary>
        /// True should be used on all containers with actual content selected. Ex. This should be set to True on container in container or a Tile with Generator, after selecting a White Duck for example
        /// If the contained item is not determined yet for example until generated, this should be set to False
        /// </summary>
        public bool ShowTileInContainer { get; set; } = true;

        ///<summary>Template name of the tile contained inside this container.</summary>
        [VisibleIf(nameof(IsContainedTemplateNameVisible)), FileName("All", "*.tx")]
        public string ContainedTemplateName { set; get; }

        ///<summary>Tag of the tile contained inside this container (set by Editor).</summary>
        public string ContainedTag { get; set; } = "";

        ///<summary>Name of the generator found inside the tile generators list.</summary>
        [VisibleIf(nameof(IsContainedTileGeneratorNameVisible)), Choice(nameof(ContainedTileGeneratorName_Values))]
        public string ContainedTileGeneratorName { set; get; }

        public bool PauseItemToShowAnimation { get; set; } = true;

        public int CollectValue { get; private set; } = 1;
        /// <summary>
        /// An empty dictionary is returned when the world or the table is missing, so the editor
        /// choice list never gets null.
        /// </summary>
        public Dictionary<string, string> ContainedTileGeneratorName_Values => World?.GetGlobalComponent<LevelDataTable>()?.GetTableValues(typeof(WeightedElement<string>)) ?? new Dictionary<string, string>();

        bool IsContainedTemplateNameVisible { get => Type == ContainerType.Fixed; }
        bool IsContainedTileGeneratorNameVisible { get => Type == ContainerType.Generator || Type == ContainerType.SharedGenerator; }

        ///<summary>Object used as the parent of the item in container</summary>
        public GameObject ContainedItemParent { set; get; }

        /// <summary>
        /// Falls back to the tag cache lookup when no tag was stored, and to an empty string when
        /// there is no contained template.
        /// </summary>
        public string Tag { get => string.IsNullOrEmpty(ContainedTag) ? GetContainedTag() : ContainedTag; }
        public bool HasItemToShowContainerTemplate { get; private set; } = false;

        /// <summary>
        /// GameObject of the item to show in container
        /// </summary>
        private GameObject itemToShow = null;

        /// <summary>
        /// GameObject of the item to show in container
        /// </summary>
        public GameObject ItemToShow { get => itemToShow; set => itemToShow = value; }

        //Template name of the item to show in container
        private string itemToShowTemplateName;

        //Scale of the itemToShow before making it child of the Tile
        private Vector3 itemToShowOriginalScale;

        /// <summary>
        /// Item name of the item to show in container
        /// </summary>
        [FileName("All", "*.tx")]
        public string ItemToShowTemplateName
        {
            get { return itemToShowTemplateName; }
            set
            {
                itemToShowTemplateName = value;
                RefreshItem();
            }
        }

        public List<string> AttachmentTemplates
        {
            get { return attachmentTemplates;}
            set
            {
                attachmentTemplates = value;
                RefreshItem();
            }
        }

        public GameObject RealContainerObject { get; set; }
        
        protected DataTables.ItemDataTable ItemDataTable => World.GetGlobalComponent<DataTables.ItemDataTable>();

        private bool inStart = true;
        private string collectValueTag;
        private DataTables.ItemData containedItemData;

        /// <summary>
        /// If true , the component ReleaseContentOnReleaseable will be disabled on the ContainedItemToShow on Container Release ( so that the container content will not be "released" if a tile is placed on the container)
        /// </summary>
        public bool ForceReleaseContentEnabled { get; set; } = false;

        /// <summary>
        /// If true, The ContainedItemToShow will be invisible and the TileMeshToshow will be the visible one
        /// </summary>
        public bool ShowContainedItemOnlyInEditor { get; set; } = false;

        /// <summary>
        /// If true and base content is empty, the container can have later assigned content.
        /// </summary>
        public bool CanBeInContainer { get; set; } = false;

        public override void OnStart()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected += ClusterCollected;
            level = World.GetGlobalComponent<Level>();
            tile = GetComponent<Tile>();
            tile.OnBeingCollected += BeingCollected;

            // Deferred so the refresh runs after start-up; the inStart flag lets a non-Fixed
            // container generate its content once.
            World.Context.Post(() => RefreshItem(inStart));
            // Adds this container's collect value under its tag; a refresh that changes the tag
            // moves it, so OnStop subtracts it under the tag it was added to.
            collectValueTag = Tag;
            World.GetGlobalComponent<EventManager>().OnCollectValueChanged?.Invoke(collectValueTag, CollectValue);
        }

        public override void OnActivate()
        {
            if (MainLoop.IsEditor && World.PlayMode == PlayMode.Editor)
            {
                RefreshItem();
            }
        }

        public void RefreshItem(bool inStart = false)
        {
            if (Type == ContainerType.RealObjectHolder)
            {
                RefreshRealObject(inStart);
            }
            else
            {
                RefreshMeshBasedItem(inStart);
            }

            if (collectValueTag != null && collectValueTag != Tag)
            {
                var eventManager = World.GetGlobalComponent<EventManager>();
                eventManager.OnCollectValueChanged?.Invoke(collectValueTag, -CollectValue);
                collectValueTag = Tag;
                eventManager.OnCollectValueChanged?.Invoke(collectValueTag, CollectValue);
            }
        }

        private void RefreshRealObject(bool inStart)
        {
            RealContainerObject?.GetComponent<ObjectDisabler>()?.Disable();
        }

        private void RefreshMeshBasedItem(bool inStart = false)
        {
            // The property setters call RefreshItem, which can happen during loading before the
            // component is created.
            if (Created) // auto refresh can be done before created
            {
                SetupContainedItemData();

                RefreshAttachement();

                // The previous model is destroyed first so that only one shown item exists per
                // container.
                itemToShow?.Destroy();
                itemToShow = null;

                // Generation happens only on the start refresh of a non-Fixed container; a Fixed
                // container keeps its editor-set content.
                if (Type != ContainerType.Fixed && inStart)
                {
                    //Setting inStart false to avoid generating a new item each time we set the ItemToShowTemplateName to be the MeshTemplate of the item
                    this.inStart = false;

                    string tileName = DetermineTileName(ContainedTemplateName);
                    var content = GenerateContentItemData(tileName);
                    if(content != null)
                    {
                        ContainedTemplateName = content.TemplateFilename;
                        ContainedTag = content.Id;
                        // Writes the backing field instead of the setter, which would start
                        // another refresh.
                        itemToShowTemplateName = content.MeshTemplate;
                    }
                }

                if (!string.IsNullOrEmpty(ItemToShowTemplateName) && ShowTileInContainer)
                {
                    // Example: "Items/Duck.tx" becomes "Items/Duck_container.tx"; every ".tx" in
                    // the path is replaced.
                    string containerAdjustedTemplatePath = ItemToShowTemplateName.Replace(".tx", "_container.tx");
                    if (TemplateReader.FileExists(containerAdjustedTemplatePath))
                    {
                        HasItemToShowContainerTemplate = true;
                        itemToShow = World.CreateObjectFromFile(containerAdjustedTemplatePath);
                    }
                    else
                    {
                        HasItemToShowContainerTemplate = false;
                        itemToShow = World.CreateObjectFromFile(ItemToShowTemplateName);
                    }
                    itemToShow.CanSave = false;
                    // Kept so BeingCollected can restore the model's own scale once it leaves the
                    // tile.
                    itemToShowOriginalScale = itemToShow.LocalScale;
                    // Divides by the tile's scale so the model keeps its world size under the
                    // tile; with tile scale 2 and model scale 1 the local scale becomes 0.5.
                    itemToShow.LocalScale = new Vector3(
                        itemToShowOriginalScale.X / GameObject.LocalScale.X,
                        itemToShowOriginalScale.Y / GameObject.LocalScale.Y,
                        itemToShowOriginalScale.Z / GameObject.LocalScale.Z
                        );
                    itemToShow.Parent = ContainedItemParent ?? GameObject;
                    itemToShow.MakeNameUnique();
                    itemToShow.SetRenderingLayer(SetRenderingLayerComponent.RenderingLayer.Tile.ToInt());

                    // Run again now that the model exists, so new attachments are parented next to
                    // it.
                    RefreshAttachement();

                    if (PauseItemToShowAnimation)
                    {
                        CollectAnimators(itemToShow).ForEach(animator => Pause(animator));
                    }

                    // Before start the model stays visible, so it shows in the editor but is
                    // hidden in play.
                    if (ShowContainedItemOnlyInEditor && Started)
                    {
                        itemToShow.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// The lookup runs only while no item data is cached; the first item whose template matches
        /// wins.
        /// </summary>
        private void SetupContainedItemData()
        {
            if (containedItemData == null)
            {
                // Find item by contained template name, case where the container has contained asset from editor and is not randomized
                containedItemData = ItemDataTable
                    .Items.Select(item => item.Value)
                    .Where(item => item.TemplateFilename == ContainedTemplateName)
                    .FirstOrDefault();
                if (containedItemData != null)
                {
                    // Setup the container tag for the currently placed item
                    ContainedTag = containedItemData.Id; 
                }
            }
        }

        public void AssignRealObject(GameObject realobject)
        {
            // Only tiles flagged to preserve their state are taken; any other object is ignored
            // and the current one stays.
            var tilePreserveState = realobject.GetComponent<Tile>().PreserveStateInContainer;
            if (tilePreserveState)
            {
                this.SetPropertyOverriden(nameof(RealContainerObject));
                // The previously held object is destroyed before the new one replaces it.
                RealContainerObject?.Destroy();
                RealContainerObject = realobject;
                RealContainerObject.Parent = ContainedItemParent;
                RealContainerObject.LocalPosition = Vector3.Zero;
            }
        }

        public void ReplaceContainedTile(string newTileTag)
        {
            if (ItemDataTable.Items.TryGetValue(newTileTag, out var itemData))
            {
                ContainedTemplateName = itemData.TemplateFilename;
                ContainedTag = itemData.Id;
                containedItemData = itemData;
                ItemToShowTemplateName = itemData.MeshTemplate;
                RefreshItem();
            }
        }

        /// <summary>
        /// Hands ownership of the model to the caller; the container no longer destroys it on
        /// refresh or release.
        /// </summary>
        public void DetachItemToShow(out GameObject itemToShow)
        {
            itemToShow = this.itemToShow;
            this.itemToShow = null;
        }
        private void RefreshAttachement(Vector3? localScale = null)
        {
            if (AttachmentTemplates == null)
            {
                return;
            }

            // Fetched again because this can run from a setter before OnStart has stored the tile.
            tile = GetComponent<Tile>();
            // Only refreshable attachments are removed; the rest stay attached.
            var attachmentsToRefresh = tile.Attachments.Where(x => x.Refreshable).ToList();
            
            foreach (var attachment in attachmentsToRefresh)
            {
                tile.Detach(attachment);
                attachment.GameObject.Destroy();
            }
            
            foreach (var attachmentTemplate in AttachmentTemplates)
            {
                var obj = World.CreateObjectFromFile(attachmentTemplate);
                obj.MakeNameUnique();
                obj.CanSave = false;
                var attachment = obj.GetComponent<Attachment>();
                tile.Attach(attachment, false);
                // Without a given scale, the first attachment's own scale is used for all of them;
                // with two templates at scales 1 and 2, both end up at 1.
                localScale ??= attachment.LocalScale;
                obj.LocalScale = localScale.Value;
                if (itemToShow != null)
                {
                    obj.Parent = itemToShow.Parent;
                }
            }
        }

        /// <summary>
        /// Collects the embedded animators from a gameObject in a list.
        /// </summary>
        /// <param name="gameObject">The game object.</param>
        /// <returns>The list of animators.</returns>
        private List<EmbeddedAnimatorComponent> CollectAnimators(GameObject gameObject)
        {
            return gameObject.AllActiveComponents.OfType<EmbeddedAnimatorComponent>().ToList();
        }

        /// <summary>
        /// Pauses an embedded animator.
        /// </summary>
        /// <param name="animator">The animator.</param>
        private void Pause(EmbeddedAnimatorComponent animator)
        {
            // A zero time scale stops playback and a zero time rewinds to the first frame, so the
            // model shows a still pose.
            animator.TimeScale = 0;
            animator.TimeMS = 0;
        }

        /// <summary>
        /// Example: "Tiles/Duck.tx" gives "Duck"; a name with no slash is kept whole because
        /// LastIndexOf returns -1 and the start becomes 0. A null name gives "JokerTile".
        /// </summary>
        private string DetermineTileName(string containedTemplateName)
        {
            if(containedTemplateName == null) 
            {
                return "JokerTile";
            }
            else
            {
                int startIndexOfTileName = containedTemplateName.LastIndexOf("/") + 1;
                string tileName = containedTemplateName.Substring(startIndexOfTileName).Replace(".tx", "");
                return tileName;
            }
        }

        public void SetItemFadeToColorEnabled(bool enable)
        {
            itemToShow?.SetFadeToColorEnabled(enable);
            RealContainerObject?.SetFadeToColorEnabled(enable);
        }

        public void SetItemFadeColor(Color fadeTo)
        {
            itemToShow?.SetFadeToColorShaderParam(fadeTo);
            RealContainerObject?.SetFadeToColorShaderParam(fadeTo);
        }

        /// <summary>
        /// Called when the container is collected. The contained object becomes the object collected.
        /// </summary>
        /// <param name="tile"></param>
        private void BeingCollected(Tile tile)
        {
            // The model is moved to the level so it outlives the collected tile.
            if (itemToShow != null)
            {
                // The world position is saved before reparenting and set again after, so the model
                // does not jump.
                var restoredPosition = itemToShow.WorldPosition;
                itemToShow.Parent = level.GameObject;
                itemToShow.MakeNameUnique();
                itemToShow.WorldPosition = restoredPosition;
                // The original scale applies again because the tile's scale no longer divides it.
                itemToShow.LocalScale = itemToShowOriginalScale;
            }
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected -= ClusterCollected;
            // Unsubscribes before dropping the tile reference, which the handler removal needs.
            tile.OnBeingCollected -= BeingCollected;
            tile = null;

            eventManager.OnCollectValueChanged?.Invoke(collectValueTag, -CollectValue);
            collectValueTag = null;
        }

        private void ClusterCollected(Cluster cluster)
        {
            // Releases only when this tile is part of the cleared cluster and the component is
            // enabled.
            if (cluster.TilesInCluster.Contains(tile) && Enabled)
            {
                ReleaseContent();
            }
        }

        /// <summary>
        /// Releases the content of a container , for example a duck appears on the tile. This creates the tile object that the duck belongs to
        /// </summary>
        ///<return>The releated Tile</return>
        public Tile ReleaseContent()
        {
            if (Type == ContainerType.RealObjectHolder)
            {
                return ReleaseRealObject();
            }
            else
            {
                return ReleaseMeshTemplateContainer();
            }
        }

        private Tile ReleaseRealObject()
        {
            // The held object goes back under the board's tile parent at the container's position;
            // its rigid body is moved too so physics agrees with the transform.
            RealContainerObject.Parent = level.TilesParentObj;
            var position = GameObject.WorldPosition;
            RealContainerObject.WorldPosition = position;
            RealContainerObject.GetComponent<RigidBody2D>()?.SetPosition(position.ToVector2());
            RealContainerObject.GetComponent<ObjectDisabler>()?.Enable();
            return RealContainerObject.GetComponent<Tile>();
        }

        private Tile ReleaseMeshTemplateContainer()
        {
            // do not release with empty content placeholder
            if (string.IsNullOrEmpty(ContainedTemplateName)) return null;

            var obj = World.CreateObjectFromFile(ContainedTemplateName);

            if (obj != null)
            {
                obj.WorldPosition = GameObject.WorldPosition;
                obj.Parent = level.GameObject;
                obj.MakeNameUnique();


                var tileCreated = obj.GetComponent<Tile>();

                var tutorialComponent = GetComponent<TutorialAffectedTileComponent>();
                if (tutorialComponent != null)
                {
                    var tileTutorialComponent = tileCreated.GameObject.AddComponent<TutorialAffectedTileComponent>();
                    tileTutorialComponent.Step = tutorialComponent.Step;
                }

                if (tileCreated != null)
                {
                    // Add tile and all its clusters to level
                    level.AddTile(tileCreated);
                    World.GetGlobalComponent<OneLinerTracking>()?.SpawnTile(tileCreated);

                    // Gift content is collected at once and nothing is returned; its attachments
                    // are not moved but are still cleared below.
                    if (GetComponent<GiftContent>()?.MayContainGift == true)
                    {
                        level.CollectTile(tileCreated, GameObject.WorldPosition);
                        return null; // it is collected so will return null
                    }

                    //Player should see the attachments only after getting them on the board, not before, when they are still on the container
                    tile.Attachments.ForEach(t => t.GameObject.Enabled = true);
                    tileCreated.Attach(tile.Attachments);
                }

                // Cleared whether or not a tile came out, so the container keeps no attachments
                // after release.
                tile.Attachments.Clear(); // detach
                
                itemToShow?.Destroy();
                return tileCreated;
            }
            else
            {
                itemToShow?.Destroy();
                return null;
            }
        }
        public void AddContainedItem(DataTables.ItemData containedItemData)
        {
            // A template path containing "/Joker" becomes a LevelBasedSpawner, any other a
            // Generator.
            Type = containedItemData.TemplateFilename.Contains("/Joker") ? ContainerType.LevelBasedSpawner : ContainerType.Generator;
            ContainedTemplateName = containedItemData.TemplateFilename;
            ItemToShowTemplateName = containedItemData.MeshTemplate;
            // Passing true makes the refresh generate content for the new non-Fixed type.
            RefreshItem(true);
        }

        public void AddAttachmentItem(DataTables.ItemData containedItemData)
        {
            // The setter replaces any previous list and refreshes while it is still empty; the
            // added template is used on the next refresh.
            AttachmentTemplates = new List<string>();
            AttachmentTemplates.Add(containedItemData.TemplateFilename);
        }

        private DataTables.ItemData GenerateContentItemData(string itemName)
        {
            // Fixed, SharedGenerator, ObjectiveBased and RealObjectHolder generate nothing and
            // return null, so the editor-set content stays.
            switch (Type)
            {
                case ContainerType.Generator:
                    return GenerateGeneratorContentTemplate();
                case ContainerType.LevelBasedSpawner:
                    return JokerDataFactory.GetJokerData(itemName);
            }
            return null;
        }

        private DataTables.ItemData GenerateGeneratorContentTemplate()
        {
            if (!string.IsNullOrEmpty(ContainedTileGeneratorName))
            {
                // The generator component is added only for one draw and removed at once, so the
                // object keeps no generator.
                var weightedGenerator = GameObject.AddComponent<WeightedTileGenerator>();
                weightedGenerator.Init(ContainedTileGeneratorName);
                var tileData = weightedGenerator.GenerateTileData();
                // Removed after reading the data; the returned item data stays valid.
                GameObject.RemoveComponent(weightedGenerator);
                return tileData;
            }
            // Without a generator name nothing is drawn, and the caller keeps its current content.
            return null;
        }

        public string GetContainedTag()
        {
            if (ContainedTemplateName != null)
            {
                var tileTagCache = World.GetGlobalComponent<TileTagCache>();
                return tileTagCache.GetTag(ContainedTemplateName);
            }
            return "";
        }

    }
}
