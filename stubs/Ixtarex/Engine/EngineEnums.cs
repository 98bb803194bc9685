// Stand-in for small Ixtarex engine enums passed to the native engine (native engine library absent).
namespace Ixtarex.Engine
{
	public enum PlatformId
	{
		Unknown,
		Win32,
		iOS,
		tvOS,
		macOS,
		Android,
		Linux,
	}

	public enum StorageError
	{
		None,
		NotFound,
		Failed,
	}

	public enum ParticleAnimationSchedule
	{
		Update,
		Render,
		Never,
	}
}
