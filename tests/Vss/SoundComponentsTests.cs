/*
 * Checks the sound components against the native sound framework, reading its state through the
 * exports declared in Native. Start runs its setup once per process: it writes a small JSON bank
 * into the data path's Audio folder, points the settings component's setup bank path at it, and
 * has the world create the context and the global actor. Each test then makes objects on the
 * world, adds audio components to them, and reads play counts, variables, actor existence or bank
 * state from the native side, destroying its objects at the end.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Xunit;

namespace Tests.Vss
{
	/// <summary>
	/// The sound part as the start joins it: the settings component on the game's Settings object (as Config/Settings.tx
	/// holds it), the context and the global actor as global components of the application's world (as the game asks for
	/// them), banks read from the data path.
	/// </summary>
	public class SoundComponentsTests
	{
		/// <summary>
		/// Components post actions by label, while the native play counts are keyed by id:
		/// "music_off" counts under "a-music-off". MusicVolume defaults to 80 within 0 to 100, and
		/// m_gameplay_bgm has the states calm and frenzy.
		/// </summary>
		const string SetupBank = @"[{""version"":1},{
			""actions"":[{""id"":""a-music-on"",""label"":""music_on""},{""id"":""a-music-off"",""label"":""music_off""},
				{""id"":""a-sfx-on"",""label"":""sfx_amb_on""},{""id"":""a-tap"",""label"":""sfx_tap""}],
			""game_parameters"":[{""label"":""MusicVolume"",""properties"":{""default_value"":80,""min_value"":0,""max_value"":100}}],
			""state_sets"":[{""label"":""m_gameplay_bgm"",""states"":[{""label"":""calm""},{""label"":""frenzy""}]}],
			""actor_templates"":[{""id"":""t-tile"",""label"":""Tile""}]}]";

		/// <summary>
		/// Also serves as the once-only flag: it stays null until Start has written the banks and
		/// made the components.
		/// </summary>
		static AudioGlobalActorComponent s_globalActor;

		static World Start()
		{
			if (s_globalActor == null)
			{
				string audio = Path.Combine(TestApp.DataPath, "Audio");
				Directory.CreateDirectory(audio);
				File.WriteAllText(Path.Combine(audio, "setup.vssbnk"), SetupBank);
				// The level bank gets the same text, so that it can be loaded as a real file
				// beside the missing one in the bank test.
				File.WriteAllText(Path.Combine(audio, "level.vssbnk"), SetupBank);
				var app = TestApp.Start();
				var settings = app.Settings.GetComponent<AudioSettingsComponent>() ?? app.Settings.AddComponent<AudioSettingsComponent>();
				// Another test may have started the application before the banks were written: the setup bank is read again.
				settings.ApplyPerformanceOption("vss_setup_bank_path", "Audio/setup.vssbnk");
				// Asked for before the global actor and not kept: the call only has to make the
				// context exist on the world.
				app.World.GetGlobalComponent<AudioContextComponent>();
				s_globalActor = app.World.GetGlobalComponent<AudioGlobalActorComponent>();
			}
			return TestApp.Start().World;
		}

		[Fact]
		public void PostedActionPlaysOnItsActor()
		{
			var world = Start();
			Assert.True(Native.IsInitialized());
			Assert.NotEqual(ulong.MaxValue, s_globalActor.Id);

			// Counts on the global actor add up across tests and earlier posts, so they are
			// compared with the value read before. For the ambient action only a positive count is
			// required.
			int before = Native.GetPlayCount(s_globalActor.Id, "a-music-off");
			s_globalActor.StartAction("music_off");
			s_globalActor.StartAction("sfx_amb_on");
			Assert.Equal(before + 1, Native.GetPlayCount(s_globalActor.Id, "a-music-off"));
			Assert.True(Native.GetPlayCount(s_globalActor.Id, "a-sfx-on") > 0);

			var tile = world.CreateObject(null, "Tile");
			var actor = tile.AddComponent<AudioActorComponent>();
			Assert.True(Native.ActorExists(actor.Id));
			actor.StartAction("sfx_tap");
			// The tile's actor is new, so its count starts at 0: the tap must land there once and
			// never on the global actor.
			Assert.Equal(1, Native.GetPlayCount(actor.Id, "a-tap"));
			Assert.Equal(0, Native.GetPlayCount(s_globalActor.Id, "a-tap"));

			tile.Destroy();
			// Destroying the object must also remove its actor on the native side.
			Assert.False(Native.ActorExists(actor.Id));
		}

		[Fact]
		public void ActionComponentPlaysItsLabelledActionOnStart()
		{
			var world = Start();
			// SuspendCreate holds the components' start until FinishCreate, so the action
			// component starts with the actor component already present, and the tap plays once on
			// the tile's actor.
			var tile = world.CreateObject(null, "Tile", options: CreateOptions.SuspendCreate);
			var actor = tile.AddComponent<AudioActorComponent>();
			tile.AddComponent<AudioActionComponent>().Action = "sfx_tap";
			tile.FinishCreate();
			Assert.Equal(1, Native.GetPlayCount(actor.Id, "a-tap"));
			tile.Destroy();

			// This object has no actor component: its action is played on the global actor
			// instead, as the count before and after shows.
			var plain = world.CreateObject(null, "Plain", options: CreateOptions.SuspendCreate);
			plain.AddComponent<AudioActionComponent>().Action = "music_on";
			int before = Native.GetPlayCount(s_globalActor.Id, "a-music-on");
			plain.FinishCreate();
			Assert.Equal(before + 1, Native.GetPlayCount(s_globalActor.Id, "a-music-on"));
			plain.Destroy();
		}

		[Fact]
		public void GameParameterAndStateReachTheFramework()
		{
			var world = Start();
			var owner = world.CreateObject(null, "Music");
			var parameter = owner.AddComponent<AudioGameParameterComponent>();
			// Choosing the parameter writes the bank's default of 80 to the global actor's
			// variable; setting CurrentValue to 42 then writes 42.
			parameter.Parameter = parameter.GameParameters["MusicVolume"];
			Assert.True(Native.GetFloatVariable("MusicVolume", s_globalActor.Id, out float value));
			Assert.Equal(80f, value);
			parameter.CurrentValue = 42f;
			Assert.True(Native.GetFloatVariable("MusicVolume", s_globalActor.Id, out value));
			Assert.Equal(42f, value);

			var state = owner.AddComponent<AudioStateComponent>();
			state.StateSet = state.StateSets["m_gameplay_bgm"];
			state.State = "frenzy";
			// The native call returns a pointer to a UTF-8 string, read here into a managed
			// string.
			Assert.Equal("frenzy", Marshal.PtrToStringUTF8(Native.GetStringVariable("m_gameplay_bgm", s_globalActor.Id)));

			var settings = GameApplication.Instance.Settings.GetComponent<AudioSettingsComponent>();
			Assert.Equal("Audio/setup.vssbnk", settings.GetPropertyValue("vss_setup_bank_path"));
			// Setting vss_enabled to false must reach the framework as the user parameter "False".
			// It is set back to true so that later tests find the framework enabled.
			settings.SetPropertyValue("vss_enabled", false);
			Assert.Equal("False", VoxSoundSystemFramework.GetUserParameterValue((int)VssUserParameterDefinition.Enabled));
			settings.SetPropertyValue("vss_enabled", true);
			owner.Destroy();
		}

		[Fact]
		public void BankThatIsNotLoadedIsReportedAsSuch()
		{
			var world = Start();
			Assert.True(Native.IsFileSystemRegistered());
			var owner = world.CreateObject(null, "Banks");
			var missing = owner.AddComponent<AudioBankComponent>();
			// A path with no file behind it stays unloaded, while the level bank loads; destroying
			// the owner must unload the level bank again.
			missing.BankPath = "Audio/missing.vssbnk";
			var level = owner.AddComponent<AudioBankComponent>();
			level.BankPath = "Audio/level.vssbnk";
			Assert.False(Native.IsBankLoaded("Audio/missing.vssbnk"));
			Assert.True(Native.IsBankLoaded("Audio/level.vssbnk"));

			owner.Destroy();
			Assert.False(Native.IsBankLoaded("Audio/level.vssbnk"));
		}

		/// <summary>
		/// Declares the native framework's inspection exports used by the tests: booleans are
		/// marshalled as one byte and strings are passed as UTF-8.
		/// </summary>
		static class Native
		{
			const string Lib = "NativeVSSFramework";

			[DllImport(Lib, EntryPoint = "NativeVSSFramework_IsInitialized")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool IsInitialized();

			[DllImport(Lib, EntryPoint = "NativeVSSFramework_IsFileSystemRegistered")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool IsFileSystemRegistered();

			[DllImport(Lib, EntryPoint = "NativeVSSFramework_IsBankLoaded")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool IsBankLoaded([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

			[DllImport(Lib, EntryPoint = "NativeVSSFramework_ActorExists")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool ActorExists(ulong actor);

			[DllImport(Lib, EntryPoint = "NativeVSSFramework_GetPlayCount")]
			public static extern int GetPlayCount(ulong actor, [MarshalAs(UnmanagedType.LPUTF8Str)] string guid);

			[DllImport(Lib, EntryPoint = "NativeVSSFramework_GetFloatVariable")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetFloatVariable([MarshalAs(UnmanagedType.LPUTF8Str)] string label, ulong obj, out float value);

			[DllImport(Lib, EntryPoint = "NativeVSSFramework_GetStringVariable")]
			public static extern IntPtr GetStringVariable([MarshalAs(UnmanagedType.LPUTF8Str)] string label, ulong obj);
		}
	}
}
