/*
 * Forwards server connection status and time-limited event results to the tracking methods,
 * reordering arguments to fit their signatures: details before status, final score first.
 */
namespace Game.Tracking
{
	public partial class GameTrackingComponent
	{
		public void GameServerConnectionStatus(int connectionStatus, string details = "")
		{
			TrackGameServerConnectionStatus(details, connectionStatus);
		}

		public void TimeLimitedEvent(TleActions tle_actions, string tle_event_id, int tle_event_id_version, TleType tle_type, int final_score)
		{
			var actions = tle_actions;
			var id = tle_event_id;
			var id_version = tle_event_id_version;
			var type = tle_type;
			TrackTimeLimitedEventsStatusClient(final_score, actions, id, id_version, type);
		}
	}
}
