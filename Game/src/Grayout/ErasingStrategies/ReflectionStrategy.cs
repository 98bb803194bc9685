/*
 * Raises OnActivate for each mesh in a component group whose materials include the water
 * reflection shader's material. It passes the mesh's game object and only the matching materials.
 * Meshes added later arrive through ComponentAdded. Unlike CharacterStrategy, nothing is raised
 * when no material matches.
 */
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Linq;

namespace Game.Grayout.ErasingStrategies
{
    public class ReflectionStrategy : IGrayoutErasingStrategy, IDisposable
    {
        private const string kReflectionBdaeFileName = "Shaders/WaterReflection.bdae";

        public event EventHandler<EraseEventArgs> OnActivate;

        private readonly ComponentGroup meshGroup;
        private readonly string reflectionMaterialFileName;

        public ReflectionStrategy(ComponentGroup meshGroup)
        {
            this.meshGroup = meshGroup;
            reflectionMaterialFileName = GrayoutUtils.BdaeFileNameToMaterialFileName(kReflectionBdaeFileName);

            meshGroup.ComponentAdded += ComponentAdded;
        }

        /// <summary>
        /// Checks the meshes already in the group; called once OnActivate has its handlers, as later
        /// meshes come through ComponentAdded.
        /// </summary>
        public void CheckExistingMeshes()
        {
            // Cast assumes the group holds only MeshComponents; any other type throws
            // InvalidCastException.
            meshGroup.Components.Cast<MeshComponent>().ForEach(CheckMesh);
        }

        public virtual void Dispose()
        {
            meshGroup.ComponentAdded -= ComponentAdded;
        }

        private void ComponentAdded(Component component, ComponentGroup group)
        {
            // The added-component path uses a type test instead, skipping non-mesh components.
            if (component is MeshComponent mesh)
            {
                CheckMesh(mesh);
            }
        }

        private void CheckMesh(MeshComponent mesh)
        {
            var materials = mesh.Materials.Where(IsReflectionMaterial).ToList();

            if (materials.Any())
            {
                OnActivate?.Invoke(this, new EraseEventArgs(mesh.GameObject, materials));
            }
        }

        private bool IsReflectionMaterial(Material material)
        {
            // Compares against the name resolved once in the constructor.
            return material.FileName == reflectionMaterialFileName;
        }
    }
}
