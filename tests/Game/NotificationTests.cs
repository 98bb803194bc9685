/*
 * Drives the notification controller through native host app events. Minimizing schedules the
 * configured notifications and writes them to the native system's save file, and resuming cancels
 * them. Each test resumes in a finally block so the next test starts with nothing scheduled.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Game.Components;
using Game.Components.Notifications;
using Game.DataTables;
using Ixtarex.Engine;
using Xunit;

namespace Tests.Game
{
	public class NotificationTests
	{
		/// <summary>
		/// Codes that NativeHost_AppEvent takes for the app going to the background and coming
		/// back.
		/// </summary>
		const int kAppMinimized = 0, kAppResumed = 1;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeHost_AppEvent(int which);

		/// <summary>
		/// Creates the save storage before the controller, then ticks two frames before returning
		/// it.
		/// </summary>
		static NotificationController StartedController()
		{
			var world = TestApp.Start().World;
			world.GetGlobalComponent<PlayerSaveStorage>();
			var controller = world.GetGlobalComponent<NotificationController>();
			TestApp.Tick(2);
			return controller;
		}

		/// <summary>
		/// Two frames after each host event let the controller react before the asserts run.
		/// </summary>
		static void HostEvent(int which)
		{
			NativeHost_AppEvent(which);
			TestApp.Tick(2);
		}

		[Fact]
		public void MinimizingSchedulesTheWorkbooksNotificationsAndResumingCancelsThem()
		{
			StartedController();
			var system = NativeNotificationSystem.Instance;
			Assert.Empty(system.Scheduled);

			HostEvent(kAppMinimized);
			try
			{
				// Single fails if the one-day reminder is missing or scheduled twice.
				var comeBack = system.Scheduled.Single(n => n.Key == "ComeBack1Day");
				Assert.True(comeBack.Offset >= System.TimeSpan.FromHours(24));
				Assert.Equal(NotificationController.kDefaultNotificationSound, comeBack.SoundName);
				Assert.Contains(system.Scheduled, n => n.Key == "ComeBack3Days");
				Assert.Contains("ComeBack1Day", File.ReadAllText(Path.Combine(GlfStream.SavePath, NativeNotificationSystem.kFileName)));
			}
			finally
			{
				HostEvent(kAppResumed);
			}
			Assert.Empty(system.Scheduled);
		}

		[Fact]
		public void ADisabledGroupIsNotScheduled()
		{
			var controller = StartedController();
			// With the group off, no ComeBack key is scheduled. The finally turns the group back
			// on only after resuming.
			controller.SetNotificationGroupAbility(NotificationGroup.PlayerTimeNotification, false);
			try
			{
				HostEvent(kAppMinimized);
				Assert.DoesNotContain(NativeNotificationSystem.Instance.Scheduled, n => n.Key.StartsWith("ComeBack"));
			}
			finally
			{
				HostEvent(kAppResumed);
				controller.SetNotificationGroupAbility(NotificationGroup.PlayerTimeNotification, true);
			}
		}
	}
}
