/*
 * Extends the common achievement unlocker with summer-games achievement assets and their
 * thresholds, all exposed as inspector fields. Times are in seconds, throws and jumps in
 * centimeters, lifting in kilograms and archery in points. This class only holds the data and
 * reads none of it itself.
 */
using UnityEngine;
using VALTERO.Achievements;

namespace SportGamesCollection
{
	public class SGAchievementUnlocker : CommonAchievementUnlocker
	{
		[Header("Summer Games Achievements")]
		public Achievement SG_RelayRecord;

		public Achievement SG_DashRecord;

		public Achievement SG_HurdlesRecord;

		public Achievement SG_FourhundredMeterRecord;

		public Achievement SG_ArcheryRecord;

		public Achievement SG_HammerThrowRecord;

		public Achievement SG_HighJumpRecord;

		public Achievement SG_JavelinThrowRecord;

		public Achievement SG_LongJumpRecord;

		public Achievement SG_PoleVaultRecord;

		public Achievement SG_ShotPutRecord;

		public Achievement SG_WeightliftingRecord;

		public Achievement SG_RobinHood;

		/// <summary>
		/// Default time thresholds in seconds; for example the dash default is 5.9.
		/// </summary>
		public float SG_RelayRecordSeconds = 36f;

		public float SG_DashRecordSeconds = 5.9f;

		public float SG_HurdlesRecordSeconds = 46f;

		public float SG_FourhundredMeterRecordSeconds = 50f;

		public int SG_ArcheryRecordPoints = 90;

		/// <summary>
		/// Distances are whole centimeters, so 9000 corresponds to 90 m.
		/// </summary>
		public int SG_HammerThrowRecordCentimeters = 9000;

		public int SG_HighJumpRecordCentimeters = 250;

		public int SG_JavelinThrowRecordCentimeters = 10000;

		public int SG_LongJumpRecordCentimeters = 900;

		public int SG_PoleVaultRecordCentimeters = 620;

		public int SG_ShotPutRecordCentimeters = 2400;

		public int SG_WeightliftingRecordKilograms = 240;

		public float SG_RobinHoodDist = 0.05f;
	}
}
