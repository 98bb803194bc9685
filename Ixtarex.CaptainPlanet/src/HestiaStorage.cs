/*
 * Loads a stored configuration at startup and writes it back on request, through the native
 * encrypted storage. Init tries the backup file first, then the preconfig file. It parses the JSON
 * into Stash and dispatches it to the CaptainPlanet system when its version matches the client
 * version, then clears Stash. SetStash stamps the version onto a new object, and SaveStash
 * encrypts that object to the backup file and clears it on success.
 */
using System;

using Ixtarex.Engine;

using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace Ixtarex.CaptainPlanet
{
	internal partial class HestiaStorage
	{
		private const string BackupFilePath = "backupconfig.json";
		private const string PreconfigFilePath = "preconfig.json";

		private const string k_Version = "version";

		private bool isStarted = false;
		private JObject stash;
		public JObject Stash
		{
			get => stash;
			private set
			{
				// Compared by reference, so StashChanged fires only when a different object or
				// null is assigned. This includes both assignments made in Init.
				if (value != stash)
				{
					stash = value;
					StashChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
		public int CurrentSlot { get; private set; }
		public event EventHandler StashChanged;

		public HestiaStorage()
		{
			isStarted = false;

			ConstructNative();
		}
		
		public void Init()
		{
			if (isStarted)
			{
				return;
			}

			//candidate 1 : use the config from backup file
			IntPtr jsonBackupStrPtr = LoadDecryptedData_private(BackupFilePath, true);
			string jsonStr = MoreMarshal.NativeStringToString(jsonBackupStrPtr);
			MoreMarshal.DestroyNativeString(jsonBackupStrPtr);

			if (string.IsNullOrEmpty(jsonStr)) //candidate 2 : use the config from pre-config file
			{
				IntPtr jsonStrPtr = LoadDecryptedData_private(PreconfigFilePath, false);
				jsonStr = MoreMarshal.NativeStringToString(jsonStrPtr);
				MoreMarshal.DestroyNativeString(jsonStrPtr);
			}

			if (!string.IsNullOrEmpty(jsonStr))
			{
				Stash = JObject.Parse(jsonStr);
				// _slot falls back to -1 when it is absent.
				CurrentSlot = (int)Stash.GetValueOrDefault("_slot", -1);

				//don't dispatch the config if it's from an older version
				if (Stash.Value<string>(k_Version) == GameApplication.Instance.Defs.ClientID_Version)
				{
					// The dispatch runs while Stash still holds the parsed object, which is
					// cleared right after it.
					GameApplication.Instance.GetSystem<CaptainPlanet>().DispatchHestiaConfig();
				}

				Stash = null;
			}

			isStarted = true;
		}
		
		internal bool SaveStash()
		{
			bool result = false;

			if (isStarted && Stash != null)
			{
				// On failure Stash is kept, so a later SaveStash can retry with the same content.
				result = EncryptAndSaveData_private(BackupFilePath, Stash.ToString());
				if (result)
				{
					Stash = null;
				}
			}

			return result;
		}
		
		internal void SetStash(JObject hestiaJson)
		{
			if (hestiaJson != null)
			{
				// Stamps the caller's own object, so a reload under the same client version will
				// pass Init's version check.
				hestiaJson[k_Version] = GameApplication.Instance.Defs.ClientID_Version;
			}
			Stash = hestiaJson;
		}
	}
}
