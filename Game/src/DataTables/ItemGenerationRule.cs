/*
 * Item generation rule: Normal or Smart, with Normal as the default.
 */
namespace Game.DataTables
{
    public enum ItemGenerationRule
    {
        Normal,
        Smart,
    }
}
