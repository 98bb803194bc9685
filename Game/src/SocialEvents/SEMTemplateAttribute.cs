/*
 * Attribute that marks a property for TemplateReader.Populate to fill from an event template's
 * JSON. Name is the path looked up first, and FallbackName is the path tried when Name is absent.
 * Type chooses which reader converts the value, and ListItemType supplies the generic item type
 * for the list and custom kinds.
 */
using System;
using System.Collections.Generic;
using Ixtarex;

namespace Game.SocialEvents
{
    public class SEMTemplateAttribute : Attribute
    {
        public enum EventTemplateType
        {
            Integer,
            Float,
            Text,
            PlainText,
            Time,
            Duration,
            Counter,
            SingleList,
            MultiList,
            AppendList,
            Custom
        }

        public string Name { get; private set; }
        public EventTemplateType Type { get; private set; }

        public Type ListItemType { get; private set; }
        
        public string FallbackName { get; private set;}

        /// <summary>
        /// Empty in this base class. Subclasses return the name of a child object to search instead
        /// of the whole template.
        /// </summary>
        public virtual string ParentName { get; } = "";

        private static IEnumerable<EventTemplateType> ListTypes { get; } = new List<EventTemplateType>
        {
            EventTemplateType.SingleList,
            EventTemplateType.MultiList,
            EventTemplateType.AppendList,
            EventTemplateType.Custom
        };

        public SEMTemplateAttribute(string name, EventTemplateType type, Type listItemType = null, string fallbackName = null)
        {
            Name = name;
            Type = type;
            ListItemType = listItemType;
            FallbackName = fallbackName ?? "";
        }
    }
}
