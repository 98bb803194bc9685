/*
 * Keeps a loading overlay up while any caller still needs it, using a static counter shared by all
 * callers. Show calls raise the counter; only the call that raises it from zero hides ads and
 * pushes a blurred IngameLoading screen. Hide calls lower it, and when it drops to zero or below
 * they wait for the popup blur to finish showing before the screen is removed from the menu stack.
 * The plain variants start the task without awaiting it, the Async variants await it, and Reset
 * zeroes the counter without touching the menu stack.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Game.Ads;
using Game.Components.PostProcess;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Templates;
using UserInterface.Components;
using UserInterface.MovieClips;
using Ixtarex.Util;


namespace UserInterface.Screens
{
	public class IngameLoading : UIMenu, IFastAccess
	{
		public static bool IsLoading
		{
			get { return refCount > 0; }
		}

		public static void Reset()
		{
			refCount = 0;
		}

		private static Task ShowLoadingImpl(Action<Task> action = null)
		{
			Task task = null;

			// Only the first request pushes the screen and hides ads; later ones just bump the
			// count and get a null task, and their action is run right away.
			if (refCount == 0)
			{
				Root.GetGlobalComponent<GameAdsManager>().HideAllAds();
				task = FlashTools.PushScreenWithBlurAsync(new IngameLoading());

				if (action != null)
				{
					// The action is attached only for a successful push, so if the push faults or
					// is cancelled the action is never invoked.
					task.ContinueWith(action, TaskContinuationOptions.OnlyOnRanToCompletion);
				}
			}

			refCount++;
			if (task == null && action != null)
			{
				action(Task.CompletedTask);
			}
			return task;
		}

		public static void ShowLoading(Action<Task> action = null)
		{
			var task = ShowLoadingImpl(action);
			if (task == null)
			{
				return;
			}

			task.FireAndForgetTask();
		}

		public static async Task ShowLoadingAsync()
		{
			var task = ShowLoadingImpl();
			if (task != null)
			{
				await task;
			}
		}

		private static async Task HideLoadingImpl()
		{
			refCount--;

			// Two shows then one hide take the count from 2 to 1, so the screen stays; a second
			// hide reaches 0 and starts the removal.
			if (!IsLoading)
			{
				var popupBlur = Root.GetGlobalComponent<PopupBlur>() as PopupBlur;
				if (popupBlur != null)
				{
					await popupBlur.WhenShowComplete();
				}

				Root.Instance.MenuStack.Remove(typeof(IngameLoading));
				// This is checked again because a Show may have raised the count during the await;
				// otherwise a count pushed below zero by extra hides is clamped back to zero.
				if (!IsLoading)
				{
					refCount = 0;
				}
			}
		}

		public static void HideLoading()
		{
			var task = HideLoadingImpl();
			if (task == null)
			{
				return;
			}

			task.FireAndForgetTask();
		}

		public static async Task HideLoadingAsync()
		{
			var task = HideLoadingImpl();
			if (task != null)
			{
				await task;
			}
		}

		private IngameLoading()
		{
			// Menus under the overlay stay visible and are covered rather than hidden.
			IsKeepingBelowVisible = true;
		}

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			iconLoading.X = Stage.LocalViewport.Width / 2;
			// The cover goes in at index 0, beneath the loading icon, and is sized to the root
			// viewport.
			AddChildAt(FlashTools.CreateCover(Root.Instance.LocalViewport, 128), 0);
		}

		private static int refCount = 0;
		public IconLoading iconLoading = null;
}
}
