/*
 * Renders a reward into a new 256x256 transparent bitmap through the UI fill event, then binds it
 * as the entry material's diffuse texture.
 */
using Game.Rewards;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using System.Collections.Generic;

namespace Game.PhotoWall.EntrySetter
{
    public class TextureSetter : IEntrySetter
    {
        public int Index { get; set; }
        public IReward Reward { get; set; }
        public IMaterialParameter DiffuseParameter { get; set; }
        public IMaterialParameter OpacityParameter { get; set; }
        public Dictionary<int, BitmapData> BitmapDatas { get; set; }

        public void Setup()
        {
            var bitmapData = new BitmapData(256, 256, transparent:true);
            var eventManager = GameApplication.Instance.World.GetGlobalComponent<EventManager>();
            // If no handler is subscribed, the bitmap stays unfilled but is still stored and
            // bound.
            eventManager.UI_FillBitmapData?.Invoke(bitmapData, Reward);
            // Stored by Index, so a later setup for the same entry replaces the old bitmap;
            // BitmapDatas must be non-null.
            BitmapDatas[Index] = bitmapData; // keep strong reference
            DiffuseParameter.SetValueTexture(bitmapData.TextureHandle);
            // Opacity is set only when the material provides the parameter.
            OpacityParameter?.SetValue(1.0f);
        }
    }
}
