/*
 * Marks new users and, once an account conflict resolves toward the remote profile, defers one
 * profile-change inventory report to the next main-menu entry.
 */
using Ixtarex.Engine;
using Game.Components;
using Game.Online;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tracking.DataClasses;
using Newtonsoft.Json;
using Game.Items;

namespace Game.Tracking
{
	public partial class GameTrackingComponent
	{
		public void AccountConflictResolved(object sender, AccountLinker.EAccountLinkerChoice choice)
		{
			// SwitchRemote always qualifies; MergeRemote only while no profile-change report is
			// pending.
			if (choice == AccountLinker.EAccountLinkerChoice.SwitchRemote || (choice == AccountLinker.EAccountLinkerChoice.MergeRemote && !IsProfileChangeTrackingSent))
			{
				IsProfileChangeTrackingSent = true;
				// Detaching here stops later conflict resolutions from adding more main-menu
				// handlers.
				World.GetGlobalComponent<AccountLinker>().AccountConflictResolved -= AccountConflictResolved;
				World.GetGlobalComponent<EventManager>().OnEnterMainMenu += SendTrackingProfileChange;
			}
		}
		public void HandleNewUser(Online.NetworkMessage msg)
		{
			IsNewUser = true;
		}

		public void SendTrackingProfileChange(EnterMainMenuEventArgs args)
		{
			IsProfileChangeTrackingSent = false;
			OnInventoryStatusChanged(InventoryTrigger.PROFILE_CHANGE);
			// Unsubscribing makes the report one-shot, so later main-menu entries do not resend
			// it.
			World.GetGlobalComponent<EventManager>().OnEnterMainMenu -= SendTrackingProfileChange;
		}

		public void TriggerSocialConnectivityError()
		{
		}
	}
}
