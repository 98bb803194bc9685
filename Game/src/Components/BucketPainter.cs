/*
 * Holds a list of bucket-colour tags, each with a paint count, and answers how many paints a given
 * tag has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Engine;
namespace Game.Components
{
    public class BucketPainter : Component
    {
        public class PainterParams
        {
            [Choice("Tags")]
            public string BucketColor { get; set; }
            /// <summary>
            /// Builds the choices for BucketColor from the item data table, keeping only tags whose
            /// key contains "Bucket".
            /// </summary>
            Dictionary<string, string> Tags => GameApplication.Instance.World.GetGlobalComponent<ItemDataTable>().TagsDict.Where(tag => tag.Key.Contains("Bucket")).ToDictionary(t => t.Key, t => t.Value);
            public int NumOfPaint { get; set; } = 5;
        }

        [Ixtarex.Util.List(true, true, true)]
        public List<PainterParams> BucketPainterParams { get; set; }

        public int GetNumOfPaint(string tag)
        {
            // Returns 0 when the list is null or no entry matches; with duplicate tags the first
            // entry wins.
            return BucketPainterParams?.FirstOrDefault(bucket => bucket.BucketColor == tag)?.NumOfPaint ?? 0;
        }
    }
}
