/*
 * Stores each save slot as a file "slot<n>.bin" in Unity's persistent data folder and keeps the
 * last used slot in PlayerPrefs. Reading and writing run as jobs in the global job system, and
 * each coroutine waits for its job to finish. Init runs synchronously and returns null.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using VALTERO.Logging;
using VALTERO.Parallelism;

namespace SportGamesCollection.Profile
{
	public class ProfileManagerPC : MonoBehaviour, IProfileManager
	{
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
				PlayerPrefs.SetInt ("LastSlot", value);
			}
		}

		public string ProfileName { get { return profileName; } }

		public YieldInstruction Init()
		{
			try
			{
				LoadProfile();
			}catch(Exception error)
			{
				Debug.LogException(error);
				throw;
			}
			return null;
		}

		private static string GetDatabaseFilePath(int slot)
		{
			return Path.Combine(Application.persistentDataPath, "slot"+slot+".bin");
		}
		
		public void LoadProfile()
		{
			lastSlot = -1;
			profileName = PlayerPrefs.GetString("PlayerName", System.Environment.UserName);

			// Each flag holds File.Exists for that slot, so it is true when the slot's file is
			// present.
			slot0Free = CheckSlotAvailablity(0);
			slot1Free = CheckSlotAvailablity(1);
			slot2Free = CheckSlotAvailablity(2);

			lastSlot = PlayerPrefs.GetInt("LastSlot", -1);
		}

		private static bool CheckSlotAvailablity(int slotIndex)
		{
			return File.Exists(GetDatabaseFilePath(slotIndex));
		}

		private static void CopyStream(Stream input, Stream output)
		{
			// Copies in 32 KB chunks until Read returns 0, starting from the input's current
			// position.
			byte[] buffer = new byte[32768];
			int length;
			while((length = input.Read(buffer, 0, buffer.Length)) > 0)
				output.Write(buffer, 0, length);
		}

		private IEnumerator LoadSaveGameRoutine(int slot, Stream into)
		{
			string fileName = GetDatabaseFilePath(slot);
			yield return GlobalJobSystem.Instance.AddAndWaitForJob(new AutoFinishWorkDelegateJob("LoadSaveGame", () =>
				{
					// OpenOrCreate makes an empty file for a missing slot, so loading it copies
					// nothing.
					using(FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate))
						CopyStream(fs, into);
				}));
		}

		public YieldInstruction GetSaveGame(int slot, Stream into)
		{
			return StartCoroutine(LoadSaveGameRoutine(slot, into));
		}

		private IEnumerator SaveGameRoutine(int slot, Stream stream)
		{
			string fileName = GetDatabaseFilePath(slot);
			string tempFile = fileName + ".new";
			yield return GlobalJobSystem.Instance.AddAndWaitForJob(new AutoFinishWorkDelegateJob("LoadSaveGame", () =>
				{
					using(Stream myStream = new FileStream(tempFile, FileMode.Create))
					{
						CopyStream(stream, myStream);
						myStream.Flush();
					}

					if(File.Exists(fileName))
						File.Delete(fileName);
					File.Move(tempFile, fileName);
				}));
		}

		public YieldInstruction SaveGame(int slot, Stream stream)
		{
			return StartCoroutine(SaveGameRoutine(slot, stream));
		}
	}
}
