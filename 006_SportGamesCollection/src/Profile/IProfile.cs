/*
 * Profile data that restores itself from a save stream and writes itself into one.
 */
namespace SportGamesCollection.Profile
{
	using System.IO;
	using JetBrains.Annotations;

	public interface IProfile
	{
		void Load([NotNull] Stream savegameStream);

		void Save([NotNull] Stream into);
	}
}
