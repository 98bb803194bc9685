/*
 * An engine component with no state or behavior of its own, registered through the Component
 * attribute.
 */
namespace Ixtarex.Firebase.App
{
	using Ixtarex.Engine;
	
	[Component("Online/Firebase/Firebase App",true)]
	public class FirebaseAppComponent : Component 
	{
		public FirebaseAppComponent()
		{
		}
	}
}
