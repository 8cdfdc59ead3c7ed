/*
 * Base asset describing a discipline: title, animation name and score type, with subclasses
 * supplying the logic type, a course id and a preparation coroutine. Static helpers combine a
 * course id with a difficulty, order two scores by whether the score type ranks low or high first,
 * and format a score with its placement for display. Negative scores are printed as dashes instead
 * of numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.Localization;
using SportGamesCollection.GameLogic;

namespace SportGamesCollection.Discipline
{
    public abstract class DisciplineDescription : ScriptableObject
    {
        [LocalizedTerm]
        public string Title = string.Empty;
        
        public string AnimationName = string.Empty;

        public DisciplineScoreType ScoreType;

        public abstract Type DisciplineLogicType { get; }
        public abstract int UniqueCourseId { get; }

        public abstract IEnumerator PrepareDiscipline(DisciplinePreparationParams preparationParams);

        public class DisciplinePreparationParams
        {
            public DisciplinePreparationParams()
            {
                Players = new List<BaseGameLogicMode.PlayerDescription>();
            }

            /// <summary>
            /// Created in the constructor and settable only here, so callers fill this list rather
            /// than replace it.
            /// </summary>
            public List<BaseGameLogicMode.PlayerDescription> Players { get; private set; }

            public DifficultLevel Difficulty { get; set; }
        }

        /// <summary>
        /// Shifts the course id one decimal place and adds the level plus one, so course id 123
        /// with (int)level 2 gives 1233.
        /// </summary>
        public static int GetUniqueDisciplineDifficultId(DisciplineDescription discipline, DifficultLevel level)
        {
            return discipline.UniqueCourseId * 10 + (int)level + 1;
        }

        /// <summary>
        /// A negative result means the left score ranks first. Time types rank the lower score
        /// first, so 10.5 against 12 gives -1; Distance, Points and Weight rank the higher score
        /// first, so the same pair gives 1. Any other score type throws.
        /// </summary>
        public static int CompareScores(double leftScore, double rightScore, DisciplineScoreType scoreType)
        {
            switch (scoreType)
            {
                case DisciplineScoreType.Time:
                case DisciplineScoreType.TimeMinutes:
                    if (leftScore < rightScore)
                        return -1;
                    else if (rightScore < leftScore)
                        return 1;
                    return 0;

                case DisciplineScoreType.Distance:
                case DisciplineScoreType.Points:
                case DisciplineScoreType.Weight:
                    if (leftScore > rightScore)
                        return -1;
                    else if (rightScore > leftScore)
                        return 1;
                    return 0;
            }

            throw new ArgumentOutOfRangeException("Can not compare scores of type " + scoreType);
        }

        public static string GetScoreString(double score, int placement, DisciplineScoreType scoreType)
        {
            string result = string.Empty;

            // A negative score is shown as a dashed placeholder with no placement prefix.
            if (score < 0)
            {
                switch (scoreType)
                {
                    case DisciplineScoreType.Time:
                        {
                            int hundredths = (int) Math.Round(score * 100);
                            int minutes = hundredths / 6000;
                            int seconds = hundredths / 100 % 60;
                            int mseconds = hundredths % 100;

                            // The format strings in this branch hold no placeholders, so their
                            // arguments are ignored and only dashes are printed. A negative score
                            // yields minutes of 0 or less, so Time always takes the seconds form:
                            // -1 gives "--.--s".
                            if (minutes > 0)
                            {
                                result += string.Format("--:--", minutes, seconds) + "." +
                                          string.Format("--", mseconds) + " min";
                            }
                            else
                            {
                                result += string.Format("--", seconds) + "." + string.Format("--", mseconds) + "s";
                            }

                            break;
                        }
                    
                    case DisciplineScoreType.TimeMinutes:
                    {
                        int hundredths = (int) Math.Round(score * 100);
                        int minutes = hundredths / 6000;
                        int seconds = hundredths / 100 % 60;
                        int mseconds = hundredths % 100;

                        // Always uses the minutes form, "--:--.-- min".
                        result += string.Format("--:--", minutes, seconds) + "." +
                                  string.Format("--", mseconds) + " min";

                        break;
                    }

                    case DisciplineScoreType.Distance:
                        result += "-.--m";
                        break;

                    case DisciplineScoreType.Points:
                        result += "- P";
                        break;

                    case DisciplineScoreType.Weight:
                        result += "- KG";
                        break;
                }
            }
            else
            {
                switch (scoreType)
                {
                    case DisciplineScoreType.Time:
                        {
                            // Works in whole hundredths: 75.456 rounds to 7546, giving 1 minute,
                            // 15 seconds and 46 hundredths, shown as "01:15.46 min". A score of
                            // 9.5 gives 950 and "09.50s".
                            int hundredths = (int) Math.Round(score * 100);
                            int minutes = hundredths / 6000;
                            int seconds = hundredths / 100 % 60;
                            int mseconds = hundredths % 100;

                            if (minutes > 0)
                            {
                                result += string.Format("{0:00}:{1:00}", minutes, seconds) + "." +
                                          string.Format("{0:00}", mseconds) + " min";
                            }
                            else
                            {
                                result += string.Format("{0:00}", seconds) + "." + string.Format("{0:00}", mseconds) +
                                          "s";
                            }

                            break;
                        }
                    
                        case DisciplineScoreType.TimeMinutes:
                        {
                            // Always uses the minutes form, so 9.5 gives "00:09.50 min".
                            int hundredths = (int) Math.Round(score * 100);
                            int minutes = hundredths / 6000;
                            int seconds = hundredths / 100 % 60;
                            int mseconds = hundredths % 100;

                            result += string.Format("{0:00}:{1:00}", minutes, seconds) + "." +
                                      string.Format("{0:00}", mseconds) + " min";

                            break;
                        }

                    case DisciplineScoreType.Distance:
                        // The score is divided by 100, so 1234 gives "12.34m"; the decimal
                        // separator follows the current culture.
                        result += (score / 100d).ToString("0.00m");
                        break;

                    case DisciplineScoreType.Points:
                        // Rounded to a whole number, so 12.6 gives "13 P".
                        result += score.ToString("0 P");
                        break;

                    case DisciplineScoreType.Weight:
                        result += score.ToString("0 KG");
                        break;
                }

                // Placement is zero-based, so placement 0 with a Time score of 9.5 gives "#1
                // (09.50s)".
                result = string.Format("#{0} ({1})", placement + 1, result);
            }

            return result;
        }

        /// <summary>
        /// Unity serializes enum fields by numeric value, so inserting a member before existing
        /// ones would change what saved assets mean.
        /// </summary>
        public enum DisciplineScoreType
        {
            Time,
            Distance,
            Points,
            Weight,
            TimeMinutes,
        }
    }
}
