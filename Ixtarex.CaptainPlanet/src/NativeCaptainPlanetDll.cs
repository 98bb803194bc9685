/*
 * Declares a class with no state and only a public parameterless constructor.
 */
namespace Ixtarex.CaptainPlanet
{
    public class NativeCaptainPlanetDll
    {
        public NativeCaptainPlanetDll() { }
    }
}
