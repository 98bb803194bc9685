/*
 * Fills one rope object on the photo wall with up to three photos and their characters. Init
 * places the left story on the left slot, or on the middle slot if it is a transport story, and
 * the right story on the right slot. Each photo is renamed after its POI so it can be clicked and
 * found again, and slots with no story are disabled. Update finds photos by that name and
 * refreshes them. SetPictureOnPhoto initialises the picture and then adds or removes the character
 * beside it according to the story's progress.
 */
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Store;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Firebase.Crashlytics;

namespace Game.PhotoWall
{
    public class RopeHelper : Component
    {
        public const string PhotoObjName = "Photo";

        public string PhotoLeftNodeName { get; set; } = "photo_pos_01";
        public string PhotoMidNodeName { get; set; } = "transport_poi_node_01";
        public string PhotoRightNodeName { get; set; } = "photo_pos_02";
        public string CharacterLeftNodeName { get; set; } = "CharacterNode01";
        public string CharacterRightNodeName { get; set; } = "CharacterNode02";
        public string CharacterMidNodeName { get; set; } = "CharacterNode03";

        const string text = "Left story on photowall rope should not be empty!";

        /// <summary>
        /// Exactly one of the left and middle slots gets the left story; the other receives null
        /// and is disabled. The left story must not be null.
        /// </summary>
        public void Init(Story left, Story right)
        {
            InitPhoto(PhotoLeftNodeName, CharacterLeftNodeName, 
                left.POIAndCustomization.POI.Type != CampaignDataTable.PoiType.Transport ? left : null); 
            InitPhoto(PhotoMidNodeName, CharacterMidNodeName, 
                left.POIAndCustomization.POI.Type != CampaignDataTable.PoiType.Transport ? null : left);
            InitPhoto(PhotoRightNodeName, CharacterRightNodeName, right);
        }

        /// <summary>
        /// When the left story is a transport story, only the middle slot is refreshed and the
        /// right story is skipped.
        /// </summary>
        public void Update(int index, Story left, Story right)
        {
            if (left.POIAndCustomization.POI.Type != CampaignDataTable.PoiType.Transport)
            {
                UpdatePhoto(CharacterLeftNodeName, left);
                UpdatePhoto(CharacterRightNodeName, right);
            }
            else
            {
                UpdatePhoto(CharacterMidNodeName, left);
            }
        }

        /// <summary>
        /// A missing slot node is skipped and a missing photo child is only logged. Null-reference
        /// exceptions go to the Crashlytics log instead of propagating.
        /// </summary>
        void InitPhoto(string photoNodeName, string characterNodeName, Story story)
        {
            try
            {
                var photoNode = GameObject.GetChildByName(photoNodeName);
                if (photoNode != null)
                {
                    if (story != null)
                    {
                        var photoObj = photoNode.GetChildByName(PhotoObjName);
                        if (photoObj == null)
                        {
                            var message = "RopeHelper::InitPhoto - photoObj is null. Probably during loading and can be ignored.";
                            FirebaseCrashlytics.Instance.Log(message);
                        }
                        else
                        {
                            // necessary for mouse clicking
                            photoObj.Name = story.POIAndCustomization.ToString();
                            photoObj.MakeItClickable();

                            // The purchase button under the picture is made clickable as well,
                            // when both the picture and its purchase reference exist.
                            var photoWallPictureComponent = photoObj.GetComponent<PhotoWallPicture>();
                            var photoPurchaseReference = photoWallPictureComponent?.PhotoPurchaseReference;
                            var photoPurchaseObject = photoPurchaseReference?.GameObject;
                            photoPurchaseObject?.MakeItClickable();

                            SetPictureOnPhoto(photoObj, characterNodeName, story);
                        }
                    }
                    else
                    {
                        photoNode.Enabled = false;
                    }
                }
            }
            catch (System.NullReferenceException exception)
            {
                FirebaseCrashlytics.Instance.Log(exception.StackTrace);
            }
        }

        void UpdatePhoto(string characterNodeName, Story story)
        {
            if (story != null)
            {
                // Finds the photo by the POI name Init gave it, so Update depends on Init having
                // run first.
                var photoNode = GameObject.GetChildByName(story.POIAndCustomization.ToString(), true);
                SetPictureOnPhoto(photoNode, characterNodeName, story);
            }
        }

        void SetPictureOnPhoto(GameObject photo, string characterNodeName, Story story)
        {
            var photoWallPicture = photo.GetComponent<PhotoWallPicture>();
            photoWallPicture.Init(story);

            var progression = World.GetGlobalComponent<Progression>();
            var campaign = World.GetGlobalComponent<Campaign>();

            var isNarrativeCompleted = progression.IsNarrativeCompleted(story.NarrativeId);
            var isNarrativeInProgress = campaign.IsNarrativeInProgress(story.NarrativeId);

            var characterNode = GameObject.GetChildByName(characterNodeName);
            var characterObj = characterNode?.GetChildByName(story.Character.Id);
            // Completed stories and TLE stories show no character, so any existing one is
            // destroyed.
            if (isNarrativeCompleted || story is TLEStory)
            {
                characterObj?.Destroy();
            }
            else if (story.Unlocked || isNarrativeInProgress)
            {
                // For unlocked or in-progress stories, a character is added only if none with this
                // character id is already under the node.
                if (characterObj == null)
                {
                    // The mesh is added once its DLC template is ready and not a placeholder.
                    // Loading uses this component's cancellation token, and a cancellation is
                    // swallowed.
                    DlcManager.Instance.TemplateRequired(story.Character.Mesh, CancellationToken, async (template, isPlaceholder, cancellation) =>
                    {
                        if (!isPlaceholder)
                        {
                            try
                            {
                                var character = characterNode != null
                                    ? await characterNode.AddGameObjectFromFileAsync(story.Character.Mesh, story.Character.Id, cancellationToken: CancellationToken)
                                    : null;

                                //after adding, force idle animation, only if the animation was not idle from the previous character
                                character?.GetComponent<CharacterAnimationController>()?.ForceAnimation("idle");
                            }
                            catch (System.OperationCanceledException) { }
                        }
                    });
                }
            }
        }
    }
}
