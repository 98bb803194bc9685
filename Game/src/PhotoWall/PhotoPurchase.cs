/*
 * Component that holds a photo wall picture together with the button object and label text that go
 * with it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Game.Labels;
using JetBrains.Annotations;

namespace Game.PhotoWall
{
	[UsedImplicitly]
	public class PhotoPurchase : Ixtarex.Engine.Component
	{
		public PhotoWallPicture Photo { get; set; }
		public Ixtarex.Engine.GameObject ButtonReference { get; set; }
		public LabelText LabelTextReference { get; set; }
	}
}
