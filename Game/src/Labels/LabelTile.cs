/*
 * Label element component, listed as "Labels/Label tile", that holds a tile type string and an
 * image width and height, each set through NotifySet. Both sizes start at zero and the type at
 * null.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Game.Rewards;
using Game.Items;

namespace Game.Labels
{
    [Component("Labels/Label tile")]
    public class LabelTile : LabelElement
    {
        private String tileType;
        
        public String TileType
        {
            get => tileType;
            set => this.NotifySet(ref tileType, value);
        }

        private int imageWidth;

        public int ImageWidth
        {
            get => imageWidth;
            set => this.NotifySet(ref imageWidth, value);
        }

        private int imageHeight;

        public int ImageHeight
        {
            get => imageHeight;
            set => this.NotifySet(ref imageHeight, value);
        }
    }
}
