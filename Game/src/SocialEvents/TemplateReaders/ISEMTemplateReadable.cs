/*
 * Fills an object from a Json.NET token, reporting the outcome as a bool.
 */
using Newtonsoft.Json.Linq;

namespace Game.SocialEvents.TemplateReaders
{
    public interface ISEMTemplateReadable
    {
        bool ParseFromSEM(JToken jToken);
    }
}
