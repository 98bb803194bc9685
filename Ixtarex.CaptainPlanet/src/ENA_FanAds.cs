/*
 * Defines shared ad-related types: an enum of ad providers ending with NONE, an enum of ad
 * formats, and a struct holding four integer edge offsets.
 */
using Ixtarex.Engine;

namespace Ixtarex.CaptainPlanet
{
    public enum AdProvider
    {
        ADMOB = 0,
        FAN = 1,
        GLADS = 2,
        UNITYADS = 3,
        VUNGLE = 4,
        IRONSOURCE = 5,
        APPLOVIN = 6,
        NONE = 7,
    }

    public enum AdType
    {
        ADS_BANNER = 0,
        ADS_INTERSTITIAL = 1,
        ADS_NATIVE = 2,
        ADS_INCENTIVISED = 3,
        ADS_OFFERWALL = 4,
    }

    public struct Insets
    {
        public int Top;
        public int Left;
        public int Bottom;
        public int Right;
    }
}
