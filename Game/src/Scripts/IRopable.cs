/*
 * Exposes a list of attachments and the template property name for them.
 */
using System.Collections.Generic;
using Game.Scripts.BoardElements;

namespace Game.Scripts
{
    public interface IRopable
    {
        List<Attachment> Attachments { get; }
        string AttachmentsTemplatePropertyName { get; }
    }
}
