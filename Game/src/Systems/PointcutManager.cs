using Ixtarex.Engine;
using Ixtarex.CaptainPlanet;
using Newtonsoft.Json.Linq;
using Game.Online;

namespace Game.Systems
{
    /// <summary>
    /// Forwards each pointcut trigger as a network message instead of putting pointcut data into
    /// events, so the receiver can keep it for later events.
    /// </summary>
    public class PointcutManager : ISystem
    {
        // Used to detect the first launch where an AID is generated. All other launches have a new session id.
        public static bool IsFirstLaunch = false;
        /// <summary>
        /// The handler is attached to a static event, so it must be detached in OnDestroy or the
        /// destroyed system would keep receiving triggers.
        /// </summary>
        void ISystem.OnCreate()
        {
            // We are no longer including the pointcut data in the events. We're listening for pointcut trigger event 
            // to store in a variable and send with aid or tutorial skipped events.
            Pointcut.OnPointcutTriggered += OnPointcutTriggered;
        }

        void ISystem.OnUpdate(double dt)
        {
        }

        void ISystem.OnDestroy()
        {
            Pointcut.OnPointcutTriggered -= OnPointcutTriggered;
        }

        private void OnPointcutTriggered(string location, JObject data)
        {
            // The location becomes the single key, e.g. location "shop" with data {...} is sent as
            // {"shop": {...}}.
            JObject pcData = new JObject { [location] = data };
            TypedNetworkMessage<JToken>.Send(ENetworkMessageType.POINTCUT_TRIGGERED, pcData);
        }
    }
}
