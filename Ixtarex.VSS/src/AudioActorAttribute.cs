/*
 * Marker attribute with no data, applied to properties such as InitializationTemplate.
 */
namespace Ixtarex.VSS
{
	[System.AttributeUsage(System.AttributeTargets.Property)]
	public class AudioActorAttribute : System.Attribute
	{
		public AudioActorAttribute()
		{ }
	}
}
