/*
 * Stores one player's settings and progress (volumes, unlocked and last chosen difficulty, best
 * results per discipline and difficulty, named flags and counters) and turns it into a nested
 * binary record and back. Save writes the whole record through SaveState, and Load reads it back
 * through LoadState. The two methods must keep the same section names, order and nesting. Load
 * replaces the flag, counter and best-result tables, and it replaces the other fields only as far
 * as reading gets before any exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SportGamesCollection.GameLogic;
using UnityEngine;
using VALTERO.Logging;
using VALTERO.Tools.Serialization;
using VALTERO.Tools.Serialization.BinaryData;
using VALTERO.Versioning;


namespace SportGamesCollection.Profile
{
	public class Profile : IProfile
	{
		/// <summary>
		/// Key for the best-result table: two variants match only when both the discipline name and
		/// the difficulty are equal.
		/// </summary>
		public struct DisciplineVariant
		{
			public string DisciplineName;
			public DifficultLevel Difficulty;

			public override int GetHashCode()
			{
				// Combines the name hash with the difficulty hash times 13, so the same name at
				// two difficulties usually lands in different buckets.
				return DisciplineName.GetHashCode() + Difficulty.GetHashCode() * 13;
			}

			public override bool Equals(object obj)
			{
				if(!(obj is DisciplineVariant))
					return false;
				return DisciplineName == ((DisciplineVariant)(obj)).DisciplineName && Difficulty == ((DisciplineVariant)(obj)).Difficulty;
			}
		}

		public struct DisciplineScore
		{
			public double Score;
			public int Placement;
		}

		private const int CurrentSaveVersion = 1;

		private float musicVolume = 1.0f;
		private float sfxVolume = 1.0f;

		private DifficultLevel currentUnlockedLevel;
		private DifficultLevel currentUnlockedLevelAnimationPlayed;

		/// <summary>
		/// One entry per discipline and difficulty pair, written as a "BestDisciplineResults"
		/// section holding a count followed by that many entries.
		/// </summary>
		private Dictionary<DisciplineVariant, DisciplineScore> bestDisciplineResults = new Dictionary<DisciplineVariant, DisciplineScore>();

		private DifficultLevel mostRecentSelectedDifficulty;
		private BreakDownData lastBreakDownData;

		/// <summary>
		/// Named counters and flags let other code keep arbitrary values without adding new fields;
		/// each is saved in its own section.
		/// </summary>
		private Dictionary<string, int> integerCounters = new Dictionary<string, int>();
		private Dictionary<string, bool> flags = new Dictionary<string, bool>();

		public Profile()
		{
		}

		public void SetFlag(string name, bool set)
		{
			if(flags.ContainsKey(name))
				flags[name] = set;
			else
				flags.Add(name, set);
		}

		public bool GetFlag(string name)
		{
			// A name that was never set reads as false, the default for bool.
			bool result;
			flags.TryGetValue(name, out result);
			return result;
		}

		public void ChangeCounter(string name, int change)
		{
			// A missing name starts at the change itself, so ChangeCounter("x", 3) on an empty
			// table stores 3, and a later ChangeCounter("x", -1) stores 2.
			int currentVal;

			if(integerCounters.TryGetValue(name, out currentVal))
				integerCounters[name] = currentVal + change;
			else
				integerCounters.Add(name, change);
		}

		public int GetCounter(string name)
		{
			int result;
			integerCounters.TryGetValue(name, out result);
			return result;
		}

		/// <summary>
		/// Overwrites any stored result without comparing scores, so the caller decides what counts
		/// as best.
		/// </summary>
		public void SetBestDisciplineResult(DisciplineVariant variant, DisciplineScore result)
		{
			if(bestDisciplineResults.ContainsKey(variant))
				bestDisciplineResults[variant] = result;
			else
				bestDisciplineResults.Add(variant, result);
		}

		/// <summary>
		/// Returns the caller's default when this discipline and difficulty have no stored result.
		/// </summary>
		public DisciplineScore GetBestDisciplineResult(DisciplineVariant variant, DisciplineScore defaultResult)
		{
			if(bestDisciplineResults.ContainsKey(variant))
				return bestDisciplineResults[variant];
			return defaultResult;
		}

		public float MusicVolume
		{
			get
			{
				return musicVolume;
			}
			set
			{
				musicVolume = value;
			}
		}
		public float SfxVolume
		{
			get
			{
				return sfxVolume;
			}
			set
			{
				sfxVolume = value;
			}
		}

		public DifficultLevel CurrentUnlockedLevel
		{
			get
			{
				return currentUnlockedLevel;
			}
			set
			{
				currentUnlockedLevel = value;
			}
		}

		public DifficultLevel CurrentUnlockedLevelAnimationPlayed
		{
			get
			{
				return currentUnlockedLevelAnimationPlayed;
			}
			set
			{
				currentUnlockedLevelAnimationPlayed = value;
			}
		}

		public DifficultLevel MostRecentSelectedDifficulty
		{
			get
			{
				return mostRecentSelectedDifficulty;
			}
			set
			{
				mostRecentSelectedDifficulty = value;
			}
		}

		public BreakDownData LastBreakDownData
		{
			get
			{
				return lastBreakDownData;
			}
			set
			{
				lastBreakDownData = value;
			}
		}

		/// <summary>
		/// A null stream keeps the current values, apart from the breakdown data, which is always
		/// replaced with a fresh object first.
		/// </summary>
		public void Load(Stream savegameStream)
		{
			// LoadState reads into this object, so it has to exist before LoadState runs.
			lastBreakDownData = new BreakDownData();

			if(savegameStream != null)
			{
				try
				{
					DataReader dr = new BinaryDataReader(savegameStream);
					LoadState(dr);
				}
				catch(Exception e)
				{
					// A read error is logged but not thrown again, so the profile keeps whatever
					// had been read before the failure.
					UnityEngine.Debug.LogException(e);
				}
			}
		}

		private void LoadState(DataReader dr)
		{
			// Flags and counters are cleared before reading, so values from an earlier profile do
			// not carry over.
			flags.Clear();
			integerCounters.Clear();

			// "Header" encloses the whole record and is closed only by the last Close below. The
			// version and save time are read before the settings.
			dr.Open("Header");
			int saveVersion = dr.ReadInt("Version");
			uint savegameGameVersion = dr.ReadUInt("GameVersion");
			long saveTimeUtc = dr.ReadLong("SaveTimeUtc");

			MusicVolume = dr.ReadFloat("MusicVolume");
			SfxVolume = dr.ReadFloat("SfxVolume");
			currentUnlockedLevel = (DifficultLevel)dr.ReadInt("CurrentUnlockedLevel");
			currentUnlockedLevelAnimationPlayed = (DifficultLevel)dr.ReadInt("CurrentUnlockedLevelAnimationPlayed");

			// The breakdown data reads its own part of the stream at this point, between the
			// unlock levels and the most recent difficulty.
			lastBreakDownData.Load(dr);

			mostRecentSelectedDifficulty = (DifficultLevel)dr.ReadInt("MostRecentSelectedDifficulty");

			dr.Open("BestDisciplineResults");
			bestDisciplineResults.Clear();
			int bestDisciplineResultsCount = dr.ReadInt("Count");
			for(int i = 0;i < bestDisciplineResultsCount;i ++)
			{
				dr.Open("Entry");
				string discplineName = dr.ReadString("DiscplineName");
				DifficultLevel dif = (DifficultLevel)dr.ReadInt("Difficulty");
				double sc = dr.ReadDouble("Score");
				int pl = dr.ReadInt("Placement");

				bestDisciplineResults.Add(new DisciplineVariant{Difficulty = dif, DisciplineName = discplineName}, new DisciplineScore{Placement = pl, Score = sc});

				dr.Close();
			}
			dr.Close();


			// TryOpen lets a record without this section still load, and in that case the flags
			// stay empty. Entries are read until no further "Flag" opens.
			if(dr.TryOpen("ArbitraryFlags"))
			{
				while(dr.TryOpen("Flag"))
				{
					string key = dr.ReadString("Name");
					bool val = dr.ReadBool("Value");
					
					// A name that appears twice makes Add throw, and Load catches and logs it.
					flags.Add(key, val);

					dr.Close();
				}
				dr.Close();
			}

			if(dr.TryOpen("ArbitraryIntegerCounters"))
			{
				while(dr.TryOpen("Counter"))
				{
					string key = dr.ReadString("Name");
					int val = dr.ReadInt("Value");
					
					integerCounters.Add(key, val);

					dr.Close();
				}
				dr.Close();
			}

			dr.Close();
		}

		/// <summary>
		/// Disposing the writer ends the write once SaveState has closed every section.
		/// </summary>
		public void Save(Stream into)
		{
			using(var dw = new BinaryDataWriter(into))
			{
				SaveState(dw);
			}
		}

		private void SaveState(DataWriter dw)
		{
			dw.Open("Header");
			dw.Write("Version", CurrentSaveVersion);
			dw.Write("GameVersion", GameVersion.Version);
			// The save time is stored as DateTime.ToBinary, as a long.
			dw.Write("SaveTimeUtc", DateTime.UtcNow.ToBinary());

			dw.Write("MusicVolume", MusicVolume);
			dw.Write("SfxVolume", SfxVolume);
			dw.Write("CurrentUnlockedLevel", (int)currentUnlockedLevel);
			dw.Write("CurrentUnlockedLevelAnimationPlayed", (int)currentUnlockedLevelAnimationPlayed);

			// Breakdown data is written only when set, at the same place in the order where
			// LoadState reads it.
			if(lastBreakDownData != null)
				lastBreakDownData.Save(dw);

			dw.Write("MostRecentSelectedDifficulty", (int)mostRecentSelectedDifficulty);

			dw.Open("BestDisciplineResults");
			dw.Write("Count", bestDisciplineResults.Count);
			foreach(KeyValuePair<DisciplineVariant, DisciplineScore> bestResult in bestDisciplineResults)
			{
				dw.Open("Entry");
				dw.Write("DiscplineName", bestResult.Key.DisciplineName);
				dw.Write("Difficulty", (int)bestResult.Key.Difficulty);
				dw.Write("Score", bestResult.Value.Score);
				dw.Write("Placement", bestResult.Value.Placement);
				dw.Close();
			}
			dw.Close();

			dw.Open("ArbitraryFlags");
			foreach(KeyValuePair<string, bool> kv in flags)
			{
				dw.Open("Flag");
				dw.Write("Name", kv.Key);
				dw.Write("Value", kv.Value);
				dw.Close();
			}
			dw.Close();

			dw.Open("ArbitraryIntegerCounters");
			foreach(KeyValuePair<string, int> kv in integerCounters)
			{
				dw.Open("Counter");
				dw.Write("Name", kv.Key);
				dw.Write("Value", kv.Value);
				dw.Close();
			}
			dw.Close();

			// Closes the "Header" opened at the top, which holds all the other sections.
			dw.Close();
		}
	}
}
