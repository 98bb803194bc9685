/*
 * Loads a sound data bank from BankPath on creation and unloads it on destroy, keeping the
 * returned handle in m_bankId. In the editor it also watches the audio resources root for .vssbnk
 * files. When the file whose name matches BankPath changes, the bank is reloaded; when it is
 * deleted, the bank is unloaded. These reactions are posted through World.Context rather than run
 * inside the watcher callback.
 */
using System;
using System.IO;

using Ixtarex.Util;
using Ixtarex.VSS;
using Ixtarex.Engine;

namespace Ixtarex.VSS
{
	[Component("Audio/VSS/AudioBank")]
	[KeepInHeadlessMode(false)]
	internal class AudioBankComponent : Component, IVssFileSystemChangeHandler
	{
		public AudioBankComponent() : base()
		{ }
		#region Public and Protected Methods

		protected override void OnCreate()
		{
			base.OnCreate();

			if (MainLoop.IsEditor)
			{
				var audioResourcesRootPath = VoxSoundSystemFramework.GetAudioResourcesRootFullPath();
				if (audioResourcesRootPath != null)
				{
					m_fileSystemChangeListener = new VssFileSystemListener(audioResourcesRootPath, "*.vssbnk");
					m_fileSystemChangeListener.RegisterFileSystemChangeHandler(this);
				}
			}

			LoadBank();
		}

		protected override void OnDestroy()
		{
			if (MainLoop.IsEditor)
			{
				m_fileSystemChangeListener?.UnregisterFileSystemChangeHandler(this);
			}

			UnloadBank();

			base.OnDestroy();
		}

		void LoadBank()
		{
			if (BankPath != null)
			{
				m_bankId = VoxSoundSystemFramework.LoadDataBank(BankPath);
				VoxSoundSystemFramework.LoadEditorBankInfo(BankPath);
			}
		}

		void UnloadBank()
		{
			if (m_bankId != k_nInvalidID)
			{
				VoxSoundSystemFramework.UnloadDataBank(m_bankId);
				m_bankId = k_nInvalidID;
			}
		}

		public void OnChanged(FileSystemEventArgs e)
		{
			var bankFileName = VoxSoundSystemFramework.ExtractFileNameFromPath(BankPath);
			var changedFileName = VoxSoundSystemFramework.ExtractFileNameFromPath(e.Name);
			// Only the file names are compared, so paths that differ only in folder are treated as
			// the same bank; a null name on either side never matches.
			if (bankFileName != null && changedFileName != null && bankFileName.CompareTo(changedFileName) == 0)
			{
				if (e.ChangeType == WatcherChangeTypes.Changed)
				{
					World.Context.Post((x) =>
					{
						LoadBank();
					}, null);
				}
				else if (e.ChangeType == WatcherChangeTypes.Deleted)
				{
					World.Context.Post((x) =>
					{
						UnloadBank();
					}, null);
				}
			}
		}

		public void OnRenamed(RenamedEventArgs e)
		{
			if (BankPath != null)
			{
				var currentFileName = e.Name;
			}
		}

		public void OnError(ErrorEventArgs e)
		{
			Exception ex = e.GetException();
		}
		#endregion

		#region Protected and Private Members
		private UInt32 m_bankId = k_nInvalidID;
		VssFileSystemListener m_fileSystemChangeListener;
		#endregion

		#region Public Properties
		[FileName("AudioBank", "info.vssbnk")]
		public string BankPath
		{
			get { return m_bankPath; }
			set
			{
				if (m_bankPath != value)
				{
					m_bankPath = value;

					// Before creation the new path is only stored and OnCreate loads it; after
					// creation the old bank is unloaded before the new one loads.
					if (Created)
					{
						UnloadBank();
						LoadBank();
					}
				}
			}
		}
		private string m_bankPath;

		/// <summary>
		/// This value marks that no bank is loaded, and UnloadBank skips it.
		/// </summary>
		const UInt32 k_nInvalidID = 0xFFFFFFFF;
		#endregion

	}
}
