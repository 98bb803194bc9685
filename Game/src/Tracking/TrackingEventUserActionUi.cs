namespace Game.Tracking
{
	/// <summary>
	/// Download-content screen events, sent as their UiAction ids.
	/// </summary>
	public enum TrackingEventUserActionUi
	{
		RemindWhenWifi = (int)GameTrackingComponent.UiAction.MANDATORY_DLC_POP_UP_DISPLAYED,
		RemindYes = (int)GameTrackingComponent.UiAction.MANDATORY_DLC_POP_UP_UPDATE
	}
}
