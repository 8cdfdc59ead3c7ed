/*
 * Adds Inspector slots for the winter games achievements and their numeric thresholds on top of
 * CommonAchievementUnlocker; this class declares data only and has no methods of its own.
 */
using UnityEngine;
using VALTERO.Achievements;

namespace SportGamesCollection
{
	public class WGAchievementUnlocker : CommonAchievementUnlocker
	{
		#region Fields

		[Header("Winter Games Achievements")]
		public Achievement WG_PerfectGame;

		public Achievement WG_LongJump;
		public Achievement WG_HighSpeed;
		public Achievement WG_BobMaster;
		public Achievement WG_LugeMaster;
		public Achievement WG_DownhillMaster;
		public Achievement WG_GiantSlalomMaster;
		public Achievement WG_Perfect;
		public Achievement WG_OutOfTheHouse;
		public Achievement WG_AllTheGates;
		public Achievement WG_TooProudToQuit;
		public Achievement WG_TelemarkEnthusiast;

		/// <summary>
		/// Threshold units follow the names: centimeters, km/h, a gate count and a jump count; e.g.
		/// 14000 cm is 140 m.
		/// </summary>
		public float WG_LongJumpCentimeters = 14000f;
		public float WG_HighSpeedKMH = 200f;
		public int WG_TooProudToQuitMissedGates = 3;
		public int WG_TelemarkEnthusiastJumpCount = 50;

		#endregion
	}
}
