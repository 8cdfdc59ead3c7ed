/*
 * Holds the curling match in progress, reached through the static CurrentMatch: the stones on the
 * ice, the stone being thrown, the phase, and the aim, strength and spin of the throw. Reset
 * clears the per-throw values but leaves ActiveStones and CurrentStone as they are.
 * DestroyAllStones removes every stone object and empties the list, and GetPoints scores the
 * stones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Curling
{
	public class GloballySharedActiveCurlingMatchData
	{
		public static GloballySharedActiveCurlingMatchData CurrentMatch;

		public List<CurlingStoneBehaviour> ActiveStones { get; private set; }

		public bool Finished;
		public float PushStrength;
		public Phases CurrentPhase;
		public bool ChangedPhase;
		public float CurrentDirection;
		public float CurrentRotation;
		public CurlingStoneBehaviour CurrentStone;

		public GloballySharedActiveCurlingMatchData()
		{
			ActiveStones = new List<CurlingStoneBehaviour>();
		}

		public void Reset() {
			Finished = false;
			CurrentPhase = Phases.None;
			PushStrength = 0.0f;
			ChangedPhase = false;
			CurrentDirection = 0.0f;
			CurrentRotation = 0.0f;
			PushStrength = 0.0f;
		}

		public void DestroyAllStones()
		{
			ActiveStones.ForEach(x => GameObject.Destroy(x.gameObject));
			ActiveStones.Clear();
		}

		/// <summary>
		/// Reads the stones of the static CurrentMatch, not of this instance. Only the owner of the
		/// closest stone scores, one point per own stone within houseRadius + stoneRadius before
		/// the first opposing stone; sorted A 0.4, A 1.1, B 1.3, A 1.5 with a 1.8 limit gives A two
		/// points.
		/// </summary>
		public int GetPoints(Vector3 houseCenter, float houseRadius,
		                     float stoneRadius, int forPlayerIndex)
		{
			if (CurrentMatch.ActiveStones.Count == 0) {
				return 0;
			}

			var stones = CurrentMatch.ActiveStones.ToArray();
			var distances = new float[CurrentMatch.ActiveStones.Count];
			for (int i = 0; i < stones.Length; ++i) {
				// Out-of-game stones get infinite distance so they sort last; if the closest one
				// is out, all are.
				distances[i] = (stones[i].OutOfGame
				                ? float.PositiveInfinity
				                : Vector3.Distance(stones[i].transform.position,
				                                   houseCenter));
			}

			// Sorts distances and reorders stones with them, so index i stays paired.
			Array.Sort(distances, stones);
			if (stones[0].OutOfGame)
			{
				return 0;
			}
			else 
			{
				if (stones[0].PlayerId == forPlayerIndex) {
					int points = 0;
					for (int i = 0; i < stones.Length; ++i) {
						if (stones[i].PlayerId != stones[0].PlayerId) {
							break;
						}
						if (stones[i].OutOfGame) {
							continue;
						}
						if (distances[i] < houseRadius + stoneRadius) {
							points += 1;
						}
					}
					return points;
				}
			}

			return 0;
		}

		public enum Phases
		{
			None,
			Start,
			Aiming,
			StrengthSelection,
			Inrun,
			Sweeping,
			TopView,
			Finish
		}

	}
}
