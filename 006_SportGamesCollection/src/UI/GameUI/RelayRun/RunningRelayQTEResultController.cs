/*
 * Shows the rating comment for a relay QTE result. Perfect, Good, OK and Poor each call Show on
 * their own comment controller.
 */
using SportGamesCollection.UI.GameUI.Common;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.RelayRun {
    public class RunningRelayQTEResultController : MonoBehaviour {

        public RatingCommentUIController Perfect;
        public RatingCommentUIController Good;
        public RatingCommentUIController Okay;
        public RatingCommentUIController Poor;
        public RatingCommentUIController Valid;


        /// <summary>
        /// A result value not listed in the switch shows nothing. Several comments can end up shown
        /// if this is called repeatedly, because nothing here hides the others.
        /// </summary>
        public void ShowResult(Runner.QTEResult qteResult) {
            switch (qteResult) {
                case Runner.QTEResult.Perfect:
                    Perfect.Show();
                    break;
                case Runner.QTEResult.Good:
                    Good.Show();
                    break;
                case Runner.QTEResult.OK:
                    Okay.Show();
                    break;
                case Runner.QTEResult.Poor:
                    Poor.Show();
                    break;
            }
        }
    }
}
