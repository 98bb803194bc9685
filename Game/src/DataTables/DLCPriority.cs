/*
 * Download priority: Default, Mandatory or Optional. Default is value 0.
 */
namespace Game.DataTables
{
    public enum DLCPriority
    {
        Default,
        Mandatory,
        Optional,
    }
}
