/*
 * Owns a separate World that holds the game definition root object, built in OnCreate and
 * destroyed with that world in OnDestroy. OnCreate loads the first *.game file found at the asset
 * root. If there is none, it builds a default "Game" object named after the application's root
 * folder. It then adds a default material provider and a Settings child when either is missing.
 * The property getters all read from that root, so they expect OnCreate to have run. Save writes
 * the root back as a template into a .game file under the data path.
 */
using System;
using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    /// <summary>
    ///     System that contains a reference to game definition world and node.
    /// </summary>
    [DependsOn(typeof(ComponentAssemblies))]
    [DependsOn(typeof(FileSystemManager))]
    public class GameDefinitionSystem : ISystem
    {
        /// <summary>
        ///     Root node of the game definition.
        /// </summary>
        public GameObject GameDefinition { get; private set; }

        public World GameDefinitionWorld { get; private set; }

        /// <summary>
        ///     Node containing game settings.
        /// </summary>
        public GameObject Settings
        {
            get
            {
                // Null until OnCreate has built the root.
                return GameDefinition != null ? GameDefinition.GetChildByName("Settings", false) : null;
            }
        }

        /// <summary>
        ///     Game name.
        /// </summary>
        public string GameName
        {
            get
            {
                return GameDefinition.GetComponent<GameDefinitionComponent>().GameName;
            }
        }

        public string GameProfileSelector
        {
            get
            {
                return GameDefinition.GetComponent<GameDefinitionComponent>().GameProfileSelector;
            }
        }

        public GameDefinitionComponent GameDefinitionComponent
        {
            get
            {
                return GameDefinition.GetComponent<GameDefinitionComponent>();
            }
        }

        [Util.Preserve]
        public GameDefinitionSystem()
        {
        }

        void ISystem.OnCreate()
        {
            // An existing root is destroyed before a new one is built, while an existing world is
            // kept and reused.
            if (GameDefinition != null)
            {
                GameDefinition.Destroy();
            }

            if (GameDefinitionWorld == null)
            {
                GameDefinitionWorld = new World(true);
            }

            // When several .game files match, only the first one found is loaded.
            string gameDefinitionFile = GlfStream.EnumerateFiles("", "*.game", false).FirstOrDefault();
            if (string.IsNullOrEmpty(gameDefinitionFile))
            {
                GameDefinition = GameDefinitionWorld.CreateObject(null, "Game");
                // The default game name is the last segment of the application's root path.
                GameDefinition.AddComponent<GameDefinitionComponent>().GameName = System.IO.Path.GetFileName(GameApplication.Instance.RootPath);
                GameDefinition.AddComponent<LevelsComponent>();
            }
            else
            {
                gameDefinitionFile = gameDefinitionFile.TrimStart('/');
                GameDefinition = GameObject.CreateFromFile(GameDefinitionWorld, gameDefinitionFile, null, "Game");

                if (GameDefinition.IsTemplated())
                {
                    GameDefinition.BreakTopLevelTemplate();
                }
            }

            // Added only when no component on the root already implements
            // IDefaultMaterialProvider.
            if (!GameDefinition.Components.OfType<IDefaultMaterialProvider>().Any())
            {
                GameDefinition.AddComponent<DefaultMaterialComponent>();
            }

            // Settings is looked up by child name, so the child loaded from Config/Settings.tx is
            // named "Settings" to make later Settings reads find it.
            if (Settings == null)
            {
                GameDefinition.AddGameObjectFromFile("Config/Settings.tx", "Settings");
            }

            GameDefinition.IsSceneRoot = true;
        }

        void ISystem.OnUpdate(double dt)
        {
        }

        void ISystem.OnDestroy()
        {
            if (GameDefinition != null)
            {
                GameDefinition.Destroy();
                GameDefinition = null;
            }
            // Disposed without a null check, so OnDestroy expects OnCreate to have created the
            // world.
            GameDefinitionWorld.Dispose();
            GameDefinitionWorld = null;
        }

        public void Save()
        {
            // Save reuses the first .game file already in the data folder; otherwise it creates
            // one named after GameName, e.g. "Demo" gives Demo.game under DataPath.
            string filePath = System.IO.Directory.GetFiles(GameApplication.Instance.DataPath, "*.game").FirstOrDefault();

            if (string.IsNullOrEmpty(filePath))
            {
                filePath = System.IO.Path.Combine(GameApplication.Instance.DataPath, GameName + ".game");
            }

            GameDefinition.CreateTemplateFromRoot().Save(filePath);
        }
    }
}
