/*
 * Item kind: None, Containable or Attachment. None is the default value.
 */
namespace Game.DataTables
{
    public enum ItemType
    {
        None,
        Containable,
        Attachment,
    }
}
