// Stand-in for the native graphics library's glitch.ps3 bindings (native library absent).
namespace glitch.ps3
{
    public enum E_SAMPLER_TYPE
    {
        EST_CONSTANT,
        EST_IMAGE,
        EST_ANIMATION,
        EST_RANDOM,
        EST_NOISE,
        EST_GEOMETRY,
        EST_SPATIAL_CLOSEST,
        EST_SPATIAL_SUM,
        EST_SPATIAL_AVERAGE,
        EST_SPATIAL_COUNT,
    }
}
