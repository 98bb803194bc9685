/*
 * Exposure handler component that declares no members and adds no logic itself.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.PostProcess
{
    [Component("Components/Post process/Dummy exposure handler")]
    [FastAccess]
    public class DummyExposureHandler : Component, IExposureHandler
    {
    }
}
