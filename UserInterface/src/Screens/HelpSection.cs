/*
 * Shows a two-level help screen in one scrolling list. The main page lists the localized
 * categories. Tapping one swaps the list's item factory and count to that category's sub items,
 * each with a localized title and description. CurrentSubsection is -1 on the main page, so the
 * close button either pops the menu or returns there. Each sub item's open state is saved in
 * SubCategoriesOpened when it leaves the stage and reused when the list creates it again.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
	public class HelpSection : UIMenu, IFastAccess
	{
		public MovieClip bg;
		public MovieClip scrollArea;
		public Textfield textHelp;
		public Textfield textTitle;
		public Textfield bottomMask;
		public UIButton btnClose;

		private const string SubItemPrefix = "sub";

		/// <summary>
		/// Parallel to SubCategoriesLength, index for index. Both arrays build the localization
		/// keys.
		/// </summary>
		private readonly string[] MainCategories =
		{
			"Basics",
			"Powerups",
			"Skills",
			"LevelMechanics",
			"Story",
			"IngameEvents"
		};

		/// <summary>
		/// SubCategoriesLength[i] is the number of sub items under MainCategories[i], numbered from
		/// 0; for example "Basics" has items 0 to 10.
		/// </summary>
		private readonly int[] SubCategoriesLength =
		{
			11,
			13,
			9,
			32,
			7,
			2
		};

		private Bitmap logo;
		private UIScrollingList scrollingList;

		private int CurrentSubsection;
		/// <summary>
		/// Indexed by sub item index; sized to the current category's length.
		/// </summary>
		private bool[] SubCategoriesOpened;

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);

			// Hide the Topbar
			Topbar.Instance.Hide(anim: true);

			// Position
			Anchor(HorizontalAnchor.Right, 0);

			textHelp.HtmlText = Root.Instance.Localization.FormatString("UI.Help");

			btnClose.TouchTap += BtnClose_TouchTap;

			// Logo
			logo = new Bitmap(Splash.GetLogoBitmapData(), pixelSnapping: true);
			// Places the logo 40 units below the top notch.
			logo.Y = 40f + Root.topNotchSize;
			AddChild(logo);
			// X is set after AddChild, once Width is known, and centres the logo on x = 540.
			logo.X = 540f - logo.Width / 2f;

			// ScrollingList
			scrollingList = new UIScrollingList(typeof (HelpSectionItem));
			scrollingList.Name = "scrollingList";
			scrollingList.Mask = scrollArea;
			scrollingList.Layout = new VerticalLayout
			{
				HAnchor = HorizontalAnchor.Right,
				VAnchor = VerticalAnchor.Middle,
				VSpacing = 16f
			};

			// Lets the list stretch past its bounds by 10% of the scroll area height.
			scrollingList.BoundsStretch = scrollArea.Height * 0.1f;

			// Add scrollingList between scroll area and the Close Button
			AddChildAt(scrollingList, GetChildIndex(scrollArea) + 1);

			// Runs the layout once here. Logo and scrollingList must already exist, because
			// OnResize reads logo's bounds and sets the list's bounds.
			OnResize(sender, e);

			// Start with the main page
			ShowMainSection();
		}

		public void ShowMainSection()
		{
			// -1 marks the main page for BtnClose_TouchTap.
			CurrentSubsection = -1;

			textTitle.HtmlText = String.Empty;

			scrollingList.CreateItemFunction = CreateHelpSectionMainItem;
			scrollingList.ItemCount = MainCategories.Length;
		}

		public void ShowSubSection(int subsection)
		{
			CurrentSubsection = subsection;

			int length = SubCategoriesLength[subsection];
			// A new array on each entry means every sub item starts closed.
			SubCategoriesOpened = new bool[length];

			// Example: subsection 1 reads "Help.HelpSectionMainCategoryPowerups".
			textTitle.HtmlText = Root.Instance.Localization.FormatString("Help.HelpSectionMainCategory" + MainCategories[subsection]);

			scrollingList.CreateItemFunction = CreateHelpSectionSubItem;
			scrollingList.ItemCount = length;
		}

		private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// Either close the help menu or go back to the main page
			if (CurrentSubsection < 0)
			{
				Root.Instance.MenuStack.Pop();
			}
			else
			{
				ShowMainSection();
			}
		}

		protected override void OnResize(object sender, EventArgs e)
		{
			base.OnResize(sender, e);

			bg.Width = Root.Instance.LocalViewport.Width;
			bg.Height = Root.Instance.LocalViewport.Height;

			// Anchor the Close Button
			Anchor(HorizontalAnchor.Right, 0);

			// Position the Title Text Field below the Logo
			textHelp.Y = logo.GetBounds(this).Bottom + 16f;
			textTitle.Y = textHelp.GetBounds(this).Bottom + 16f;

			scrollArea.Y = textTitle.GetBounds(this).Bottom + 16f;

			// Don't stop at the bottom of the screen, stretch at least to the Close Button
			float scrollingOuterSize = btnClose.GetBounds(this).Top;
			scrollArea.Height = scrollingOuterSize - scrollArea.Y;

			// Reposition the scrollingList too
			scrollingList.OuterBounds = new Rectangle(0f, 0f, scrollArea.Width, scrollArea.Height);
			scrollingList.InnerBounds = scrollingList.OuterBounds;
			scrollingList.X = scrollArea.X;
			scrollingList.Y = scrollArea.Y;
		}

		private DisplayObject CreateHelpSectionMainItem(int itemIndex, object[] args)
		{
			string title = Root.Instance.Localization.FormatString("Help.HelpSectionMainCategory" + MainCategories[itemIndex]);
			var item = new HelpSectionItem(title, string.Empty, false);
			item.TouchTap += MainItem_TouchTap;

			return item;
		}

		private void MainItem_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			var item = touchEvent.CurrentTarget as HelpSectionItem;
			// The list index equals the category index because main items are created in
			// MainCategories order.
			int index = scrollingList.GetItemIndex(item);

			ShowSubSection(index);
		}

		private DisplayObject CreateHelpSectionSubItem(int itemIndex, object[] args)
		{
			// Example: CurrentSubsection 3 and itemIndex 5 give
			// "Help.HelpSectionSubCategoryLevelMechanics5", plus "Title" or "Desc".
			string subtitleId = "Help.HelpSectionSubCategory" + MainCategories[CurrentSubsection] + itemIndex;
			string subTitle = Root.Instance.Localization.FormatString(subtitleId + "Title");
			string subText = Root.Instance.Localization.FormatString(subtitleId + "Desc");

			var item = new HelpSectionItem(subTitle, subText, SubCategoriesOpened[itemIndex]);
			// The name carries the index, such as "sub5", so the removal handler can find the
			// slot.
			item.Name = SubItemPrefix + itemIndex;
			item.RemovedFromStage += HelpSectionSubItemRemovedFromStage;
			item.OnSizeChanged += HelpSectionSubItemOnSizeChanged;

			return item;
		}

		private void HelpSectionSubItemRemovedFromStage(object sender, EventArgs e)
		{
			var item = sender as HelpSectionItem;
			// Strips the "sub" prefix: "sub12" gives 12.
			int index = int.Parse(item.Name.Substring(SubItemPrefix.Length));

			SubCategoriesOpened[index] = item.isOpen;
		}

		private void HelpSectionSubItemOnSizeChanged(HelpSectionItem sender)
		{
			scrollingList?.UpdateItemSize(sender);
		}
	}
}
