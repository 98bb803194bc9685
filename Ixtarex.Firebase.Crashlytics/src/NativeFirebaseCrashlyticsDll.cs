namespace Ixtarex.Firebase.Crashlytics
{
	public partial class NativeFirebaseCrashlyticsDll
	{
	}
}
