/*
 * Loads a character mesh into a photo wall entry once its template is available, then styles it as
 * claimed or locked. Setup ties a cancellation source to the collection's unload event for this
 * entry's index, so unloading the entry cancels the load. The template callback clears old
 * children, loads the mesh asynchronously and unsubscribes from the unload event when it finishes.
 */
using System;
using System.Threading;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils;
using Game.Components;
using Game.DataTables;

namespace Game.PhotoWall.EntrySetter
{
    public class CharacterSetter : IEntrySetter
    {
        public Collection Collection { get; set; }
        public int Index { get; set; }
        public GameObject EntryGameObject { get; set; }
        public bool IsClaimed { get; set; }
        public CharacterData CharacterData { get; set; }

        public void Setup()
        {
            var cancellationTokenSource = new CancellationTokenSource();
            Collection.OnEntryUnload += OnEntryUnload;

            // All entries share this event, so only the unload of this entry's own index cancels.
            void OnEntryUnload(int entryIndex, GameObject gameObject)
            {
                if (entryIndex != Index)
                    return;

                cancellationTokenSource.Cancel();
            }

            DlcManager.Instance.TemplateRequired(
                CharacterData.GetMesh(true),
                cancellationTokenSource.Token,
                OnTemplateRequired);

            async void OnTemplateRequired(string template, bool isPlaceholder, CancellationToken cancellation)
            {
                // A placeholder template returns before the try, so the unload handler stays
                // attached until a real template arrives.
                if (isPlaceholder)
                    return;

                try
                {
                    try
                    {
                        var rewardImageNode = EntryGameObject.GetChildByName("reward_node");

                        var rewardCharacterNode = EntryGameObject.GetChildByName("reward_char_node");
                        // Previous character meshes are removed before loading, so a reused entry
                        // does not show two characters.
                        rewardCharacterNode.Children.ForEach(x =>
                        {
                            x?.Destroy();
                        });

                        var rewardCharacterGameObject =
                            await rewardCharacterNode.AddGameObjectFromFileAsync(CharacterData.GetMesh(true));

                        // Checked after the await, so a load that finished after the entry was
                        // unloaded is dropped before styling; the exception is swallowed below.
                        cancellation.ThrowIfCancellationRequested();

                        rewardCharacterGameObject.LocalScale = new Vector3(12f, 12f, 12f);

                        // Claimed characters hide the keychain child if it exists; unclaimed ones
                        // are tinted with the locked color from GameSettings and get an alternate
                        // rim-light texture.
                        if (IsClaimed)
                        {
                            var keychain = rewardCharacterGameObject.GetChildByName("keychain_bdae");
                            if (keychain != null)
                            {
                                keychain.Enabled = false;
                            }
                        }
                        else
                        {
                            var settings = EntryGameObject.World.GetGlobalComponent<GameSettings>();
                            rewardCharacterGameObject.SetFadeToColorEnabled(true);
                            rewardCharacterGameObject.SetFadeToColorShaderParam(settings.LockedCharacterColorInPhotoWall);
                            rewardCharacterGameObject.ChangeRimLightTexture(
                                "Textures/Characters/rimlight.tga",
                                "Textures/Characters/rimlight_2.tga");
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
                finally
                {
                    // Runs on success, on cancellation and on any other exception, so every path
                    // that reaches the try removes the handler.
                    if (Collection != null)
                        Collection.OnEntryUnload -= OnEntryUnload;
                }
            }
        }
    }
}
