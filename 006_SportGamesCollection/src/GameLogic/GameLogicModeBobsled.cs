/*
 * Bobsled mode that adds nothing to its iced-track driving base.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.GameLogic
{
	public class GameLogicModeBobsled : GameLogicModeIcedTrackDriving
	{
        public GameLogicModeBobsled() { }
    }
}
