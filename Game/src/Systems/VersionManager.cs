/*
 * Game system, declared as depending on the CaptainPlanet system, whose start-up work is
 * conditional: when IsGoldVersion is false, OnCreate copies a beta version string from the glue
 * JSON file into the game definition.
 */
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Game.Systems
{
    [DependsOf(typeof(CaptainPlanet))]
    public class VersionManager : ISystem
    {
        private static string GoldSwitcherFileName
        {
            get
            {
                return Path.Combine(GlfStream.SavePath, "gold_version");
            }
        }

        public static bool IsGoldVersion
        {
            get
            {
                return true;
            }
        }

        void ISystem.OnCreate()
        {
            if (!IsGoldVersion)
            {
                // Reads the whole glue file as text, parses it as a JSON object and stores its
                // "betaVersion" string as ClientID_Version.
                string clientIdFilePath = PathsSettingsComponent.GlueFilePath;
                string gluefileContent = AssetStream.ReadAllText(clientIdFilePath, false);
                JObject gluefileJSon = Json.LoadObject(gluefileContent);
                var gameDef = GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameDefinitionComponent;
                gameDef.ClientID_Version = ((JToken)gluefileJSon).SafeGetString("betaVersion");
            }
        }

        void ISystem.OnDestroy()
        {
        }

        void ISystem.OnUpdate(double dt)
        {
        }
    }
}
