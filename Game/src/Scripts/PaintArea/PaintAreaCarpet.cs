/*
 * A concrete paint area that keeps every base behavior, including accepting any tile.
 */
namespace Game.Scripts.PaintArea
{
    public class PaintAreaCarpet : PaintAreaBase
    {
    }
}
