/*
 * A collection page of the album screen, holding a header, a location render, twelve item slots
 * numbered 0 to 11, and left and right buttons; the class has no logic of its own to fill the
 * slots or react to the buttons.
 */
using Game.Utils;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Logs;


using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class AlbumScreenCollectionPage : Control
	{
		public UITextField header;
		public MovieClip locationRender;
		public AlbumScreenCollectionPageItem item_0;
		public AlbumScreenCollectionPageItem item_1;
		public AlbumScreenCollectionPageItem item_2;
		public AlbumScreenCollectionPageItem item_3;
		public AlbumScreenCollectionPageItem item_4;
		public AlbumScreenCollectionPageItem item_5;
		public AlbumScreenCollectionPageItem item_6;
		public AlbumScreenCollectionPageItem item_7;
		public AlbumScreenCollectionPageItem item_8;
		public AlbumScreenCollectionPageItem item_9;
		public AlbumScreenCollectionPageItem item_10;
		public AlbumScreenCollectionPageItem item_11;
		public UIButton btnLeft;
		public UIButton btnRight;
	}
}
