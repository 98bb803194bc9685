/*
 * A paint area that adds no behaviour of its own to PaintAreaBase.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

using Game.Components;
using Game.DataTables;
using Game.Scripts.Events;

namespace Game.Scripts.PaintArea
{
    [B]
    public class PaintAreaAffectedByAny : PaintAreaBase
    {
    }
}
