/*
 * Two template attributes that differ from the base only in ParentName. Populate therefore reads
 * their properties from the template's milestones or event_tuning child object, and falls back to
 * the whole template when that child is missing.
 */
using System;

namespace Game.SocialEvents
{
    public class MilestonesAttribute : SEMTemplateAttribute
    {
        public override string ParentName { get => "milestones"; }

        public MilestonesAttribute(string name, EventTemplateType type, Type listItemType = null, string fallbackPath = null) : base(name, type, listItemType, fallbackPath){ }
    }
    
    public class EventTuningAttribute : SEMTemplateAttribute
    {
        public override string ParentName { get => "event_tuning"; }
        
        public EventTuningAttribute(string name, EventTemplateType type, Type listItemType = null, string fallbackName = null) : base(name, type, listItemType, fallbackName){}
    }
}
