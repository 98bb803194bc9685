/*
 * Declares an empty public class with no members or behaviour.
 */
namespace Ixtarex.VSS
{
    public class NativeVSSFrameworkDll
    {
    }
}
