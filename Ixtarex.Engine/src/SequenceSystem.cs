/*
 * Connects the sequence library to the running game. OnCreate registers this object as
 * Sequence.GameInterface and installs a check that treats a DLL as external when its name matches
 * a game assembly. OnDestroy clears the interface. Through IGame it lists instance names for
 * editor pickers, maps full file paths to data-relative ones, and loads macro files as XML into
 * macro blocks.
 */
using Ixtarex.Util;
using Ixtarex.Sequences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using LogLevel = Ixtarex.Logs.LogLevel;

namespace Ixtarex.Engine
{
    [DependsOn(typeof(ComponentAssemblies))]
    internal class SequenceSystem : ISystem, Sequences.IGame
    {
        [Preserve]
        public SequenceSystem()
        {
        }

        void ISystem.OnCreate()
        {
            Sequence.GameInterface = this;
            AssemblyManager.IsExternalAssembly = this.IsExternalAssembly;
        }

        void ISystem.OnUpdate(double dt)
        {
        }

        void ISystem.OnDestroy()
        {
            Sequence.GameInterface = null;
        }

        private bool IsExternalAssembly(string dllName)
        {
            return ComponentAssemblies.GameAssembliesInfo.Any(x => x.DllName == dllName);
        }

        IEnumerable<string> IGame.GetInstancesList(string type, bool includeEditorOnlyGameObjects)
        {
            // A World type yields only the root's name. A GameObject type, or an empty one, yields
            // every object below the root. Any other string is taken as a component type's full
            // name, and the objects that carry such a component are yielded.
            if (type == typeof(World).FullName)
            {
                yield return GameApplication.Instance.World.Root.Name;
            }
            else if (type == typeof(GameObject).FullName || string.IsNullOrEmpty(type))
            {
                if (includeEditorOnlyGameObjects)
                {
                    foreach (var go in GameApplication.Instance.World.Root.AllChildren)
                    {
                        yield return this.GetGameObjectNameAndPath(go);
                    }
                }
                else
                {
                    foreach (var go in GameApplication.Instance.World.Root.AllChildren.Where(go => !go.IsEditorOnly()))
                    {
                        yield return this.GetGameObjectNameAndPath(go);
                    }
                }
            }
            else
            {
                Predicate<GameObject> hasGameObjectComponent;
                if (includeEditorOnlyGameObjects)
                {
                    hasGameObjectComponent = go => go.Components.Any(c => c.GetType().FullName == type);
                }
                else
                {
                    // Here the editor-only test applies to the matching component, not to the
                    // object that holds it.
                    hasGameObjectComponent = go => go.Components.Any(c => c.GetType().FullName == type && !c.IsEditorOnly());
                }

                foreach (var go in GameApplication.Instance.World.Root.AllChildren.Where(go => hasGameObjectComponent(go)))
                {
                    yield return this.GetGameObjectNameAndPath(go);
                }
            }
        }

        /// <summary>
        /// Labels an object by its name, with its parent path in parentheses. For example,
        /// "/Level/Door" gives "Door (Level/)". An object directly under the root, such as "/Door",
        /// gives its path "/Door". A path without any "/" gives the bare name.
        /// </summary>
        private string GetGameObjectNameAndPath(GameObject gameObject)
        {
            int pathEnd = gameObject.Path.LastIndexOf("/");
            if (pathEnd > 0)
            {
                string path = gameObject.Path.Substring(0, pathEnd + 1); // Include last "/"
                if (path[0] == '/')
                {
                    path = path.Substring(1, path.Length - 1); // Remove root "/"
                }
                return gameObject.Name + " (" + path + ")";
            }
            else if (pathEnd == 0)
            {
                return gameObject.Path;
            }
            else
            {
                return gameObject.Name;
            }
        }

        string IGame.GetDataPath()
        {
            return GameApplication.Instance.DataPath;
        }

        public string GetRelativePath(string fullPath)
        {
            string dataPath = GameApplication.Instance.DataPath;
            // Strips the data path plus a backslash, then turns the remaining backslashes into
            // "/". For example, DataPath "C:\Game" with "C:\Game\Seq\a.xml" gives "Seq/a.xml". A
            // path outside the data folder keeps its prefix.
            return fullPath.Replace(dataPath + "\\", "").Replace('\\', '/');
        }

        public void LoadMacro(Sequences.Blocks.MacroBlock macroBlock, string filePath, Sequence sequence, Func<System.Drawing.SizeF> resizeFunction)
        {
            // Macro elements are read into the block before Init, and Init then receives the
            // file's data-relative name.
            SequenceLoader.GetMacroElementsFromFile(this.LoadMacroDocument(filePath), macroBlock);
            string name = this.GetRelativePath(filePath);
            macroBlock.Init(name, sequence, resizeFunction);
        }

        private XDocument LoadMacroDocument(string path)
        {
            XDocument document = null;
            using (AssetStream stream = AssetStream.OpenRead(path, false))
            {
                using (var reader = System.Xml.XmlReader.Create(stream))
                {
                    try
                    {
                        document = XDocument.Load(reader, LoadOptions.None);
                    }
                    catch (System.Xml.XmlException xmlException)
                    {
                        // XML syntax errors surface as a SequenceException that wraps the
                        // original; the document is fully loaded before both streams are disposed.
                        throw new SequenceException("xml parsing error", xmlException);
                    }
                }
            }

            return document;
        }
    }
}
