// Stand-in for the Ixtarex Firebase Analytics plug-in (outside library absent): analytics are not sent.
namespace Ixtarex.Firebase.Analytics
{
	public class FirebaseAnalytics
	{
		public static FirebaseAnalytics Instance { get; } = new FirebaseAnalytics();

		public void Init()
		{
		}

		public void SetUserID(string userId)
		{
		}

		public void SetAnalyticsCollectionEnabled(bool enabled)
		{
		}
	}
}
