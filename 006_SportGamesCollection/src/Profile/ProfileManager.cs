/*
 * Keeps one manager object alive across scene loads, holding the current profile and driving its
 * load and save through an IProfileManager storage back end. Loading fetches a slot into memory
 * and then passes it to the profile's Load. Saving serializes the profile into memory and then
 * hands it to the back end. Two fields, a "saving" flag and a "queued" flag, merge save requests
 * so that no two saves run at once. Each public load or save call returns a YieldInstruction that
 * callers can wait on inside a coroutine.
 */
using System.Collections;
using System.IO;
using SportGamesCollection.UI;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.Profile
{
	public class ProfileManager : MonoBehaviour
	{
		public class ProfileChangedEvent : UnityEvent<IProfile, IProfile> { }

		public readonly ProfileChangedEvent OnProfileChanged = new ProfileChangedEvent();

		private static ProfileManager instance;
		public static ProfileManager Instance
		{ get { return instance; } }

		private IProfileManager currentProfileManager;
		public string ProfileName { get { return currentProfileManager.ProfileName; } }

		public int LastSlot
		{
			get
			{
				return currentProfileManager.LastSlot;
			}
			set
			{
				currentProfileManager.LastSlot = value;
			}
		}

		/// <summary>
		/// Only the first instance becomes Instance and gets the Steam storage component. A later
		/// instance keeps no storage back end, so its slot and save calls have nothing to use.
		/// </summary>
		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
			if(instance == null)
			{
				instance = this;
				currentProfileManager = gameObject.AddComponent<ProfileManagerSteam>();
			}
		}

		public YieldInstruction Initialize()
		{
			return currentProfileManager.Init();
		}

		private IProfile currentProfile;
		public IProfile CurrentProfile
		{
			get
			{
				return currentProfile;
			}
			// The event fires with (previous, new) only when the reference actually changes, so
			// setting the same profile again is silent.
			set
			{
				if(currentProfile != value)
				{
					IProfile prev = currentProfile;
					currentProfile = value;
					OnProfileChanged.Invoke(prev, currentProfile);
				}
			}
		}

		/// <summary>
		/// The queued flag is set first. If a save is already running, its loop sees the flag and
		/// saves again, and the caller just waits for that loop to end.
		/// </summary>
		public YieldInstruction EnsureProfileSaved(int slot)
		{
			isCurrentlyASaveQueued = true;
			if(isCurrentlySavingAProfile ) 
			{	
				return StartCoroutine(WaitUntilProfileSaveIsDone(slot));
			}
			return BeginToSaveProfile(slot);
		}

		private IEnumerator WaitUntilProfileSaveIsDone(int slot)
		{
			while(isCurrentlySavingAProfile)
				yield return null;
		}

		public YieldInstruction BeginToLoadProfile(int slot)
		{
			return StartCoroutine(AsyncLoadProfileRoutine(slot));
		}

		/// <summary>
		/// Returns null when there is no current profile. Without the queued flag set by
		/// EnsureProfileSaved, the started routine writes nothing.
		/// </summary>
		public YieldInstruction BeginToSaveProfile(int slot)
		{
			if(currentProfile != null)
			{				
				return StartCoroutine(AsyncSaveProfileRoutine(slot));
			}
			return null;
		}

		private IEnumerator AsyncLoadProfileRoutine(int slot)
		{
			LoadingScreen.BeginLoading("Profile");
			if(currentProfile != null)
			{
				Debug.Log("LoadProfile SLOT: "+ slot);
				using(MemoryStream ms = new MemoryStream())
				{
					yield return GetSaveGame(slot, ms);
					// The back end leaves the stream at its end, so it is rewound before the
					// profile reads it.
					ms.Position = 0;
					yield return null;
					currentProfile.Load(ms);
					yield return null;
				}
			}else
			{
				Debug.Log("LoadProfile currentProfile == null");
			}

			LoadingScreen.FinishLoading("Profile");
		}

		private bool isCurrentlySavingAProfile = false;
		private bool isCurrentlyASaveQueued = false;
		private IEnumerator AsyncSaveProfileRoutine(int slot)
		{
			isCurrentlySavingAProfile = true;
			SavingScreen.BeginSaving("Profile");


			// The flag is cleared before serializing, so any request that arrives during this pass
			// causes one more full pass.
			while(this.isCurrentlyASaveQueued)
			{
				isCurrentlyASaveQueued = false;
				using(MemoryStream tempProfileData = new MemoryStream())
				{
					yield return null;
					currentProfile.Save(tempProfileData);
					yield return null;
					tempProfileData.Flush();
					yield return null;
					// SaveGame reads from the stream, so it is rewound after Save has left it at
					// its end.
					tempProfileData.Position = 0;
					yield return null;
					yield return SaveGame(slot, tempProfileData);

					// Waits 1.5 real seconds after each write, unaffected by time scale, before
					// checking for another queued save.
					yield return new WaitForSecondsRealtime(1.5f);
				}
			}

			SavingScreen.FinishSaving("Profile");
			isCurrentlySavingAProfile = false;
		}

		public static void CreateInstance()
		{
			GameObject profileManagerObject = new GameObject("_profileManager");
			DontDestroyOnLoad(profileManagerObject);
			profileManagerObject.AddComponent<ProfileManager>();
		}

		public YieldInstruction GetSaveGame(int slot, Stream into)
		{
			return currentProfileManager.GetSaveGame(slot, into);
		}

		public YieldInstruction SaveGame(int slot, MemoryStream stream)
		{
			return currentProfileManager.SaveGame(slot, stream);
		}
	}
}
