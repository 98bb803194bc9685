// Stand-in for the Ixtarex engine's templatable-object interface (engine library absent).
using System.Collections.Generic;

namespace Ixtarex.Templates
{
    public interface ITemplatable
    {
        TObject Template { get; set; }
        TObject DefaultTemplate { get; }
        string TemplateLayer { get; set; }
        ITemplateConverter TemplateConverter { get; set; }

        void SetTemplateOverride(TName name, bool value);
        bool GetTemplateOverride(TName name);

        IEnumerable<string> GetTemplateChildren();
        ITemplatable GetTemplateChild(string name);
        void SetTemplateChild(string name, ITemplatable child);
        ITemplatable GetTemplateParent();
    }
}
