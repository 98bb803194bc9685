// Stand-in for the Ixtarex engine's template error handler and its default (engine library absent).
using System;
using Ixtarex.Logs;

namespace Ixtarex.Templates
{
    public interface ITemplateErrorHandler
    {
        void OnNodeTypeNotFound(TNode node);
        void OnPropertyNotFound(object instance, TName name);
        TObject OnTemplateFileNotFound(string fileName);
        void OnReferenceNotFound(string referencePath);
        void OnReferenceIgnored(object instance, TName name, string path, string referee);
        void OnTemplateException(TObject tobject, string fileName, Exception e);
    }

    public class DefaultTemplateErrorHandler : ITemplateErrorHandler
    {
        public void OnNodeTypeNotFound(TNode node) =>
            Log.AddEntry(LogLevel.Warning, "Template type '" + (node as TObject)?.ExtendedType + "' not found (" + node.Root.SourceName + ")");

        public void OnPropertyNotFound(object instance, TName name) =>
            Log.AddEntry(LogLevel.Warning, "Template property '" + name.Name + "' not found on " + instance?.GetType().FullName);

        // Missing art (a template or mesh; not a scene) reads as a blank placeholder: a unit-sized mesh and the height-map
        // child that map meshes hold; other named children are found on lookup (GameObject.GetChildByName).
        public TObject OnTemplateFileNotFound(string fileName)
        {
            Log.AddEntry(LogLevel.Warning, "Template file '" + fileName + "' not found.");
            if (fileName.EndsWith(".level", StringComparison.OrdinalIgnoreCase))
                return null;
            return TemplateReader.Parse("{ \"@type\": \"Ixtarex.Engine.GameObject\", \"/Mesh\": { \"@type\": \"Ixtarex.Engine.PlaceholderMeshComponent\" }, " +
                "\"/mesh_height\": { \"@type\": \"Ixtarex.Engine.GameObject\" } }", fileName);
        }

        public void OnReferenceNotFound(string referencePath) =>
            Log.AddEntry(LogLevel.Warning, "Can't resolve reference '" + referencePath + "'.");

        public void OnReferenceIgnored(object instance, TName name, string path, string referee) =>
            Log.AddEntry(LogLevel.Warning, "Ignored reference: " + path + " with target " + referee);

        public void OnTemplateException(TObject tobject, string fileName, Exception e) =>
            Log.AddEntry(LogLevel.Error, "Template '" + fileName + "' could not be read: " + e.Message);
    }
}
