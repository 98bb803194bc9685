// Stand-in for the Ixtarex engine's template converter interface (engine library absent).
using System;

namespace Ixtarex.Templates
{
    public interface ITemplateConverter
    {
        bool CanConvertToTemplate(object sourceInstance);
        bool CanConvertFromTemplate(Type targetType, TNode sourceNode);
        object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context);
        TNode ConvertToTemplate(object instance, TemplateContext context);
    }
}
