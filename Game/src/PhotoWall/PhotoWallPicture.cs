/*
 * Drives the photo material of one picture on the wall. OnStart looks up the diffuse texture and
 * offset parameters. Init then chooses what the photo shows from the story's progress: the story
 * photo, an exclamation image, TLE-specific handling, or a locked state. RevealAsync briefly shows
 * the empty image, then restores the chosen texture and triggers a reveal animation. Every texture
 * change goes through SetTexture, which records the path so a reveal can put it back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.DataTables;
using Game.Scripts;
using Game.SideProgress;
using Game.Store;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.PhotoWall
{
    public class PhotoWallPicture : Component
    {
        const string unlockedTextureFileName = "Textures/photo_album_exclamation.tga";
        const string unlockedMirroredTextureFileName = "Textures/photo_album_exclamation_mirrored.tga";
        const string emptyTextureFileName = "Textures/photo_album_empty.tga";
        IMaterialParameter materialDiffuseTex;
        IMaterialParameter materialTexOffset;
        /// <summary>
        /// X and Y scale applied to the transport node of transport stories; Z stays 1.
        /// </summary>
        public float TransportPoiScale { get; set; } = 1.17f;
        string currentTexture;

        public GameObject CharacterReference { get; set; }
        public PhotoPurchase PhotoPurchaseReference { get; set; }
        public Alignment Alignment { get; set; }
        public bool Locked { get; set; }

        public override void OnStart()
        {
            Material PhotoMaterial = GameObject.GetColladaMaterial("mat_photo");
            // Without a mat_photo material both parameters stay null, and Init then skips all
            // texture and lock handling.
            if (PhotoMaterial != null)
            {
                materialDiffuseTex = PhotoMaterial.GetParameter("DiffuseTex");
                materialTexOffset = PhotoMaterial.GetParameter("TexOffset");
            }
        }

        /// <summary>
        /// Shows the empty image for the delay, then puts back whatever SetTexture last recorded
        /// before the call (for example the story photo set by Init) and fires the reveal event.
        /// </summary>
        public async Task RevealAsync(Time delayBeforeReveal)
        {
            var lastTexture = currentTexture;
            SetTexture(emptyTextureFileName);

            await Task.Delay((int)delayBeforeReveal.Milliseconds);
            SetTexture(lastTexture);
            GetComponent<AnimationActivator>().TriggerEvent("reveal");
        }

        public void Init(Story story)
        {
            if (materialDiffuseTex != null)
            {
                // Offset and Locked are reset first so a reused picture keeps nothing from a
                // previous story.
                materialTexOffset.SetValue(Vector2.Zero);
                Locked = false;
                var isNarrativeCompleted = World.GetGlobalComponent<Progression>().IsNarrativeCompleted(story.NarrativeId);
                var isNarrativeInProgress = World.GetGlobalComponent<Campaign>().IsNarrativeInProgress(story.NarrativeId);
                // Checks run in order. A completed story shows its photo. Otherwise a non-TLE
                // story that is unlocked or in progress shows the exclamation image. A TLE story
                // goes to SetupTLEPhoto even when unlocked, and anything else is locked.
                if (isNarrativeCompleted)
                {
                    SetTexture(story.PhotoPath);
                }
                else if ((story.Unlocked || isNarrativeInProgress) && !(story is TLEStory))
                {
                    SetupExclamationPhoto();
                }
                else if (story is TLEStory tleStory)
                {
                    SetupTLEPhoto(tleStory);
                }  
                else
                {
                    Locked = true;
                }
            }

            if (story.POIAndCustomization.POI.Type == CampaignDataTable.PoiType.Transport)
            {
                if (GameObject.GetChildByName("transport_node") is GameObject transportNode)
                {
                    transportNode.LocalScale = new Vector3(TransportPoiScale, TransportPoiScale, 1);
                }
            }
        }

        void SetupExclamationPhoto()
        {
            switch (Alignment)
            {
                case Alignment.Left:
                    // Left shifts the offset by -0.2 in X and Right by +0.2, both by 0.15 in Y.
                    // Middle uses no offset, the right photo uses the mirrored image, and any
                    // other value throws.
                    materialTexOffset.SetValue(new Vector2(-0.2f,0.15f));
                    SetTexture(unlockedTextureFileName);
                    break;
                case Alignment.Middle:
                    materialTexOffset.SetValue(Vector2.Zero);
                    SetTexture(unlockedTextureFileName);
                    break;
                case Alignment.Right:
                    materialTexOffset.SetValue(new Vector2(0.2f, 0.15f));
                    SetTexture(unlockedMirroredTextureFileName);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A TLE photo can leave the locked state only if the player took part in its event and
        /// that event is not the currently active one.
        /// </summary>
        void SetupTLEPhoto(TLEStory tleStory)
        {
            var sideProgressManager = World.GetGlobalComponent<SideProgressManager>();
            var sideProgressNarrative = World.GetGlobalComponent<SideProgressNarrative>();
            var campaign = World.GetGlobalComponent<Campaign>();
            var chosenTLELocation = campaign.GetLocationForPOINameLocID(tleStory.POIAndCustomization.POI.NameLocId);
            
            var eventName = chosenTLELocation.GetEventName();
            if (sideProgressManager.HasParticipatedInEvent(eventName) && 
                sideProgressManager.ActiveEventLocation?.GetEventName() != eventName)
            {
                var outroPoi = tleStory.POIAndCustomization.POI;
                var searchedPoi = chosenTLELocation.Pois
                    .Where(p => p.POI == outroPoi.UnlockBy.First()).First();
                var currentPOI = sideProgressNarrative.GetCurrentPOIForLocation(chosenTLELocation);
                // The photo is handled only when the location's current POI is this outro POI or
                // the first POI that unlocks it.
                if (currentPOI == searchedPoi || currentPOI == outroPoi)
                {
                    // If either narrative has not started, the photo stays locked and the purchase
                    // button shows the store price for the POI's price tier.
                    if (!campaign.IsNarrativeStarted(searchedPoi.Narrative) || !campaign.IsNarrativeStarted(outroPoi.Narrative))
                    {
                        Locked = true;
                        var storeManager = World.GetGlobalComponent<StoreManager>();
                        var tle_store_item = storeManager.GetStoreItem(tleStory.POIAndCustomization.POI.PhotoPriceTier);
                        PhotoPurchaseReference.LabelTextReference.Text = tle_store_item.Price.Amount.Get().ToString();
                        PhotoPurchaseReference.GameObject.Enabled = true;
                        return;
                    }
                    else
                    {
                        // With both narratives started, the photo shows the exclamation image and
                        // no purchase button.
                        Locked = false;
                        SetTexture(unlockedTextureFileName);
                        return;
                    }
                }
            }
            // Every other case ends locked without showing the purchase button.
            Locked = true;
        }

        void SetTexture(string value)
        {
            currentTexture = value;
            // A GraphicsException from loading is swallowed; currentTexture already holds the new
            // path either way.
            try
            {
                materialDiffuseTex.SetTexture(value, TextureWrap.Modes.ClampEdge);
            }
            catch (GraphicsException)
            {
                // probably texture no longer exists (i.e. no longer using dlc packages)
            }
        }
    }

    //This enum is in order from left to right, as in the position in the album
    public enum Alignment
    {
        Left,
        Middle,
        Right
    }
}
