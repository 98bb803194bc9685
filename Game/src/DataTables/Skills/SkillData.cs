/*
 * Base for skill table rows: an id, a template name, and an abstract UI type string that each
 * concrete skill returns.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.CaptainPlanet;

namespace Game.DataTables.Skills
{
    public abstract class SkillData : GenericElement<string>
    {
        public abstract string UI_SkillType { get; }

        public string Id { get; set; }
        public string TemplateName { get; set; }
    }
}
