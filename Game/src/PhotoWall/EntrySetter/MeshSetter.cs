/*
 * Loads a simplified item mesh into a photo wall entry. The template is looked up by EntryId,
 * loaded asynchronously, moved under the named parent node, optionally given an animation clip and
 * passed to OnCreatedGameObject.
 */
using System;
using Game.DataTables;
using Game.Rewards;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Scripts.Events;

namespace Game.PhotoWall.EntrySetter
{
    public class MeshSetter : IEntrySetter
    {
        public GameObject EntryGameObject { get; set; }
        public virtual string EntryId { get; set; }
        public String ParentNodeName { get; set; }
        public String AnimationClipName { get; set; }
        public Action<GameObject> OnCreatedGameObject { get; set; }

        /// <summary>
        /// Because this is async void, the caller cannot await it, and OnCreatedGameObject is the
        /// only completion signal.
        /// </summary>
        public virtual async void Setup()
        {
            // The lookup runs outside the try, so a failure here is not treated as cancellation.
            var templateName = GetTemplateName(EntryId);

            try
            {
                var meshGameObject = await EntryGameObject.AddGameObjectFromFileAsync(templateName);

                GameObject parentNode = EntryGameObject.GetChildByName(ParentNodeName);

                var defaultMeshPos = meshGameObject.LocalPosition;
                // The mesh is first created under the entry root, then moved under the parent
                // node.
                meshGameObject.Parent = parentNode;

                var rewardImgNode = EntryGameObject.GetChildByName("reward_node");

                if (!string.IsNullOrEmpty(AnimationClipName))
                {
                    meshGameObject.GetComponent<EmbeddedAnimatorComponent>().CurrentClipName = AnimationClipName;
                }

                OnCreatedGameObject?.Invoke(meshGameObject);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// The id must have an entry in ItemSimplifiedMeshes, and only its template name is
        /// returned.
        /// </summary>
        public static string GetTemplateName(string id)
        {
            var ItemDataTable = GameApplication.Instance.World.GetGlobalComponent<ItemDataTable>();
            var simplifiedMeshData = ItemDataTable.ItemSimplifiedMeshes[id];
            var templateName = simplifiedMeshData.SimplifiedMeshTemplate;
            return templateName;
        }
    }
}
