/*
 * Registers every concrete ISystem type found in the game assemblies with GameApplication, then
 * asks it to create the pending systems in one step.
 */
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [DependsOn(typeof(ComponentAssemblies))]
    internal class SystemLoader : ISystem
    {
        [Util.Preserve]
        public SystemLoader()
        {
        }

        /// <summary>
        /// The filter checks only for being non-abstract and implementing ISystem, so this class
        /// and other systems that already exist are also found.
        /// </summary>
        void ISystem.OnCreate()
        {
            // Search for all non abstract classes implementing ISystem in all loaded assemblies (including game assemblies).
            foreach (var systemType in
                ComponentAssemblies.GameAssemblies.SelectMany((X) => X.GetTypes()).Where((X) =>
                !MoreReflection.IsAbstract(X) &&
                MoreReflection.ImplementsInterface(X, typeof(ISystem))))
            {
                GameApplication.Instance.AddSystem(systemType);
            }

            // Create systems
            GameApplication.Instance.CreatePendingSystems();
        }

        void ISystem.OnDestroy()
        {
        }

        void ISystem.OnUpdate(double dt)
        {
        }
    }
}
