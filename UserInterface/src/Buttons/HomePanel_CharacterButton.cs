using System;
using Game;
using Game.Components;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.MovieClips;
using UserInterface.Components;

namespace UserInterface.Buttons
{
	[FastAccess]
	public class HomePanel_CharacterButton : UIButton
	{
		/// <summary>
		/// The kinds of notification a character button can display.
		/// </summary>
		public enum NotificationType
		{
			story,
			poi_lock
		}

		/// <summary>
		/// The frame that displays the notification.
		/// </summary>
		const string frame_notification = "notification";
		/// <summary>
		/// The frame that displays the POI lock.
		/// </summary>
		const string frame_poi_lock = "poi_lock";

		/// <summary>
        /// The unlock level text field.
        /// </summary>
        public Textfield textLevel;
		public CharacterUnlockToken token;

		/// <summary>
		/// Gets the campaigns poi bound to this button.
		/// </summary>
		/// <value>The Campaigns Poi.</value>
		public CampaignDataTable.PoiData PoiData { get; private set; } = null;

		/// <summary>
		/// Gets the current narrative id when a character customization is available on this narrative.
		/// </summary>
		/// <value>The current narrative identifier.</value>
        public string CurrentNarrativeId { get; private set; }

		/// <summary>
		/// Gets what type of notification is displayed in this character button.
		/// </summary>
		/// <value>The type.</value>
		public NotificationType Type { get; private set;}

		/// <summary>
		/// Initializes this character button with the specified campaign and poi data.
		/// </summary>
		/// <param name="campaign"> The campaign the poi belongs to.</param>
		/// <param name="poiData">The POI data.</param>
		public void Init(Campaign campaign, CampaignDataTable.PoiData poiData)
        {
            PoiData = poiData;
            this.Name = PoiData.Narrative;
            // Unsubscribed on first call, so the top bar is shown once per Init.
            this.AddedToStage += HomePanel_CharacterButton_AddedToStage;
            var progression = Root.GetGlobalComponent<Progression>();
			//the poi is completed
            if (progression.IsNarrativeCompleted(PoiData.Narrative))
            {
				//Check if the customization narrative for the first character is in progress.
                if (campaign.IsNarrativeInProgress(PoiData.CustomizationNarrative1))
                {
                    SetupNotification(NotificationType.story, PoiData.Customization1, PoiData.CustomizationNarrative1);
                }
				//Check if the customization narrative for the second character is in progress.
                else if (campaign.IsNarrativeInProgress(PoiData.CustomizationNarrative2))
                {
                    SetupNotification(NotificationType.story, PoiData.Customization2, PoiData.CustomizationNarrative2);
                }
            }
			//The next poi's narrative is unlocked.
            else if (campaign.IsPoiNarrativeUnlocked(PoiData.Narrative))
            {
                // The result is not used; the story frame is shown either way.
                bool isNarrativeInProgress = campaign.IsActionPointNeededForNextStep(PoiData.Narrative);
                // Empty narrative id, so CurrentNarrativeId is cleared for an unlocked but
                // uncompleted narrative.
                SetupNotification(NotificationType.story, string.Empty, string.Empty);
            }
            else
            {
                // Locked narrative: the main character's unlock level is shown.
                SetupNotification(NotificationType.poi_lock, PoiData.MainCharacter, string.Empty);
            }
        }

		/// <summary>
		/// Forces the initialization.
		/// </summary>
		/// <param name="type">Type.</param>
		public void ForceInit(NotificationType type)
		{
			// Skips the progression checks; no character is passed, so a poi_lock type shows
			// nothing unless already on that frame.
			SetupNotification(type, string.Empty, string.Empty);
		}

		/// <summary>
		/// Setups the notification graphics.
		/// </summary>
		/// <param name="type">The notification type.</param>
		/// <param name="character">The character's name.</param>
		/// <param name="narrativeId">The narrative identifier.</param>
		void SetupNotification(NotificationType type, string character, string narrativeId)
        {
			// Clears any tint before switching frame so a previous state's colour does not carry
			// over.
			Colorize.ClearColorTransform(this);
            CurrentNarrativeId = narrativeId;
			Type = type;
            switch (type)
            {
				case NotificationType.story:
				    GotoAndStop(frame_notification);
					break;
				case NotificationType.poi_lock:
                    // When the character is missing from the table, the frame and text are left as
                    // they were.
                    if (Root.GetGlobalComponent<CharacterDataTable>().Characters.TryGetValue(character, out CharacterData characterData))
					{
						GotoAndStop( frame_poi_lock );
						// Text fields are set after GotoAndStop, on the frame that holds them.
						textLevel.VAlign = TextFormatVAlign.BOTTOM;
						textLevel.AntiSpillType = AntiSpillType.BOTH;
						textLevel.HtmlText = Root.Instance.Localization.FormatString( (LocId)"UI.POIUnlockLevel", characterData.UnlockLevel );
						token.chain.Visible = false;
						token.SetCharacter( characterData );
					}
                    break;
            }
        }

		/// <summary>
		/// Invoked when this button is added to the stage.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">The Event arguments</param>
		void HomePanel_CharacterButton_AddedToStage(object sender, EventArgs e)
        {
            // Runs once, on the first time the button reaches the stage.
            Topbar.Instance.Show(true);
            this.AddedToStage -= HomePanel_CharacterButton_AddedToStage;
        }
    }
}
