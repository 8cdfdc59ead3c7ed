/*
 * Slot-based save access; Init, reading a slot and writing a slot each return a YieldInstruction
 * that a coroutine yields to wait for completion.
 */
namespace SportGamesCollection.Profile
{
	#region using

	using System.IO;
	using UnityEngine;

	#endregion

	public interface IProfileManager
	{
		#region Instance properties

		int LastSlot { get; set; }

		string ProfileName { get; }

		#endregion

		#region Instance methods

		YieldInstruction Init();

		YieldInstruction GetSaveGame(int slot, Stream into);

		YieldInstruction SaveGame(int slot, Stream stream);

		#endregion
	}
}
