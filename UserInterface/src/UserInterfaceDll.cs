/*
 * Declares an empty class whose constructor does nothing and holds no state.
 */
namespace UserInterface
{
	public class UserInterfaceDll
	{
		public UserInterfaceDll()
		{
		}
	}
}
