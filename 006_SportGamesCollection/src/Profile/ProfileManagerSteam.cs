/*
 * Stores save slots and the last used slot as Steam Cloud files through the platform's SteamCloud
 * wrapper. Init reads "profiles.bin" and checks which of the three slot files hold data. Setting
 * LastSlot rewrites "profiles.bin" at once. Slot reads and writes run as jobs in the global job
 * system, and the returned coroutines wait for those jobs.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using VALTERO.Logging;
using VALTERO.Parallelism;
using VALTERO.Platform;
using VALTERO.Steam;
using static VALTERO.Steam.SteamCloud;

namespace SportGamesCollection.Profile
{
	/// <remarks>
	/// <para>This class expects save game files to be stored in the following slot layout:</para>
	/// <code>
	/// "slot0.bin"
	/// "slot1.bin"
	/// "slot2.bin"
	/// "profiles.bin" - the last used slot, queried without loading the whole profile
	/// </code>
	/// </remarks>
	public class ProfileManagerSteam : MonoBehaviour, IProfileManager
	{
		private static ILogContext Log = new LogContext("ProfileManagerSteam");

		private SteamPlatform steamPlatform;
		private string profileName;
		private bool slot0Free = true;
		private bool slot1Free = true;
		private bool slot2Free = true;
		private int lastSlot = -1;

		public int LastSlot
		{
			get { return lastSlot; }
			set
			{
				lastSlot = value;
				// The last slot is stored as a single 4-byte integer written by BinaryWriter. The
				// file object is created when the cloud has none yet.
				CloudFile profilesFile = steamPlatform.SteamCloud.GetStorageElement("profiles.bin");
				if(profilesFile == null)
					profilesFile = new CloudFile("profiles.bin");

				using(MemoryStream ms = new MemoryStream())
				{
					BinaryWriter bw = new BinaryWriter(ms);
					bw.Write(lastSlot);
					// GetBuffer can be longer than the data written, so only ms.Length bytes are
					// sent.
					profilesFile.Write(ms.GetBuffer(), (int)ms.Length);
					profilesFile.Update(true);
				}
			}
		}

		public string ProfileName { get { return profileName; } }

		/// <summary>
		/// Starts from the defaults: all slots free and last slot -1. Without Steam Cloud it logs
		/// an error and stops with those defaults, leaving the profile name unset.
		/// </summary>
		public IEnumerator InitRoutine()
		{
			steamPlatform = CurrentPlatform.Instance as SteamPlatform;

			slot0Free = true;
			slot1Free = true;
			slot2Free = true;
			lastSlot = -1;

			if(steamPlatform.SteamCloud == null)
			{
				Log.E("Steam profile manager requires steam cloud to be enabled!");
				yield break;
			}

			yield return GlobalJobSystem.Instance.AddAndWaitForJob(new AutoFinishWorkDelegateJob("LoadSteamProfiles", () =>
				{
					profileName = steamPlatform.UserName;
					CloudFile loadedProfiles = steamPlatform.SteamCloud.GetStorageElement("profiles.bin");
					if(loadedProfiles == null)
					{
						loadedProfiles = new CloudFile("profiles.bin");
						// Setting the property rather than the field also creates "profiles.bin"
						// with the value -1.
						LastSlot = -1;
					}else
					{
						byte[] data = loadedProfiles.Read();
						using(MemoryStream ms = new MemoryStream(data))
						{
							using(BinaryReader br = new BinaryReader(ms))
							{
								try
								{
									// A file too short for an int is logged, and lastSlot stays
									// -1.
									lastSlot = br.ReadInt32();
								}catch(Exception e)
								{
									Debug.LogError(e.Message);
								}
							}
						}
					}

					CloudFile slot0File = steamPlatform.SteamCloud.GetStorageElement("slot0.bin");
					CloudFile slot1File = steamPlatform.SteamCloud.GetStorageElement("slot1.bin");
					CloudFile slot2File = steamPlatform.SteamCloud.GetStorageElement("slot2.bin");
					// A slot counts as taken only when its file exists and has more than zero
					// bytes.
					if(slot0File != null && slot0File.Size > 0)
					{
						slot0Free = false;
					}
					if(slot1File != null && slot1File.Size > 0)
					{
						slot1Free = false;
					}
					if(slot2File != null && slot2File.Size > 0)
					{
						slot2Free = false;
					}

				}));
		}

		private static void CopyStream(Stream input, Stream output)
		{
			byte[] buffer = new byte[32768];
			int length;
			while((length = input.Read(buffer, 0, buffer.Length)) > 0)
				output.Write(buffer, 0, length);
		}

		private IEnumerator LoadSaveGameRoutine(int slot, Stream into)
		{
			string slotFileName = string.Format("slot{0}.bin", slot);
			yield return GlobalJobSystem.Instance.AddAndWaitForJob(new AutoFinishWorkDelegateJob("LoadSaveGame", () =>
				{
					CloudFile slotFile = steamPlatform.SteamCloud.GetStorageElement(slotFileName);
					// A missing slot file leaves the target stream untouched.
					if(slotFile != null)
					{
						MemoryStream ms = new MemoryStream(slotFile.Read());
						CopyStream(ms, into);
					}
				}));
		}

		private IEnumerator SaveGameRoutine(int slot, Stream stream)
		{
			string slotFileName = string.Format("slot{0}.bin", slot);
			yield return GlobalJobSystem.Instance.AddAndWaitForJob(new AutoFinishWorkDelegateJob("SaveSaveGame", () =>
				{
					// The stream is cast to MemoryStream, and its bytes up to Length are sent no
					// matter what its Position is. A rejected write throws inside the job.
					MemoryStream memStream = stream as MemoryStream;
					CloudFile cf = steamPlatform.SteamCloud.GetStorageElement(slotFileName);
					if(cf == null)
						cf = new CloudFile(slotFileName);
					if(!cf.Write(memStream.GetBuffer(), (int)memStream.Length))
						throw new Exception("Could not save to steam cloud!");
					cf.Update(true);
				}));
		}

		/// <summary>
		/// Always reports false.
		/// </summary>
		public bool IsLoading()
		{
			return false;
		}

		YieldInstruction IProfileManager.Init()
		{
			return StartCoroutine(InitRoutine());
		}

		public YieldInstruction GetSaveGame(int slot, Stream into)
		{
			return StartCoroutine(LoadSaveGameRoutine(slot, into));
		}

		public YieldInstruction SaveGame(int slot, Stream stream)
		{
			return StartCoroutine(SaveGameRoutine(slot, stream));
		}
	}
}
