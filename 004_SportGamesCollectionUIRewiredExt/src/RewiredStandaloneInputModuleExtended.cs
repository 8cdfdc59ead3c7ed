using System.Collections.Generic;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;

namespace SportGamesCollection.UI.RewiredExt
{
    /// <summary>
    /// The game's Rewired UI input module: the Rewired module that can be switched off as a whole
    /// (UIInputController turns it off while no part of the game wants UI input) and that tells
    /// which Rewired players it listens to.
    /// </summary>
    public class RewiredStandaloneInputModuleExtended : RewiredStandaloneInputModule
    {
        [SerializeField]
        private bool processEnabled = true;

        /// <summary>
        /// While false the module sends no events: selection, move, submit and cancel all stop.
        /// </summary>
        public bool ProcessEnabled
        {
            get { return processEnabled; }
            set { processEnabled = value; }
        }

        /// <summary>
        /// The ids of the Rewired players the module reads now, as its player settings give them
        /// (all game players or the listed ones, the system player if used, only playing ones if
        /// so set). Empty while Rewired is not ready.
        /// </summary>
        public int[] CurrentlyUsedPlayerIds
        {
            get
            {
                IList<Player> players = GetPlayersToProcess();
                int[] ids = new int[players.Count];
                for (int i = 0; i < ids.Length; i++)
                {
                    ids[i] = players[i].id;
                }
                return ids;
            }
        }

        public override void Process()
        {
            if (!processEnabled)
            {
                return;
            }
            base.Process();
        }
    }
}
