/*
 * Plays the end-of-match podium cutscene. Once UIController.Instance exists, it records the local
 * positions of the placeholder characters under the four placement roots, destroys them, and
 * registers itself as UIController.Instance.Cutscene. Open spawns each player's character at those
 * recorded positions, tints it by team, binds it to the Timeline track named after its placement
 * and slot, picks a fanfare object and activates Root. While Root is active, Update shows the skip
 * prompt on any input and calls StartCloseCutscene once the skip button has been held past one
 * second, and AutoGoBack calls it after 15 seconds. Close hides Root after a one-second real-time
 * wait.
 */
using Rewired;
using SportGamesCollection.GameLogic;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using VALTERO.Achievements;
using VALTERO.Tools;
using VALTERO.Localization;
using SportGamesCollection.Localization;
using TMPro;


namespace SportGamesCollection.UI
{
    public class CutsceneController : MonoBehaviour
    {
        /// <summary>
        /// Activated at the end of Open and deactivated by Closeing; Update and AutoGoBack act only
        /// while it is active.
        /// </summary>
        public GameObject Root;

        public PlayableDirector Director;
        /// <summary>
        /// Parents for the spawned characters of each placement; the children present at startup
        /// serve only as position markers and are destroyed.
        /// </summary>
        public GameObject WinnerRoot;
        public GameObject RunnerUpRoot;
        public GameObject ThirdRoot;
        public GameObject LoserRoot;

        /// <summary>
        /// Objects bound to the Timeline track named "Fanfare" in Open, chosen by the best
        /// placement of a human player.
        /// </summary>
        public GameObject FanfareGold;
        public GameObject FanfareSilverBronze;
        public GameObject FanfareNoMetal;

        /// <summary>
        /// Marker positions captured in ConnectToUIController; entry j places the j-th player who
        /// shares that placement, so each list needs at least as many entries as players that can
        /// share that place.
        /// </summary>
        List<Vector3> WinnerPositions = new List<Vector3>();
        List<Vector3> RunnerUpPositions = new List<Vector3>();
        List<Vector3> ThirdPositions = new List<Vector3>();
        List<Vector3> LoserPositions = new List<Vector3>();



        public Animator SkipButtonAnimator;

        /// <summary>
        /// Chosen by TeamFlag in Open; any flag other than Team1, Team2 or Team3 gets Team4.
        /// </summary>
        public Material Team1;
        public Material Team2;
        public Material Team3;
        public Material Team4;

        public ControlMethods.UIControlIconSwitcherSetter UISetter;


        /// <summary>
        /// Seconds since any input was last seen; once it reaches 3 the skip prompt is hidden
        /// again.
        /// </summary>
        private float inactiveTime = 0;
        /// <summary>
        /// Seconds the skip button has been held without release; set back to 0 on any frame it is
        /// not held.
        /// </summary>
        private float quitButtonTime = 0;
        /// <summary>
        /// Required hold duration in seconds; the prompt's fill fraction is quitButtonTime divided
        /// by this.
        /// </summary>
        private const float maxQuitButtonTime = 1;


        private void OnEnable()
        {
            // Polls every frame, so registration waits however long UIController takes to appear.
            StartCoroutine(ConnectToUIController());
        }

        private IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
                yield return null;

            // Destroy takes effect at the end of the frame, so childCount and the child indices
            // stay stable while this loop runs.
            for (int i = 0; i < WinnerRoot.transform.childCount; i++)
            {
                WinnerPositions.Add(WinnerRoot.transform.GetChild(i).localPosition);
                Destroy(WinnerRoot.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < RunnerUpRoot.transform.childCount; i++)
            {
                RunnerUpPositions.Add(RunnerUpRoot.transform.GetChild(i).localPosition);
                Destroy(RunnerUpRoot.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < ThirdRoot.transform.childCount; i++)
            {
                ThirdPositions.Add(ThirdRoot.transform.GetChild(i).localPosition);
                Destroy(ThirdRoot.transform.GetChild(i).gameObject);
            }


            for (int i = 0; i < LoserRoot.transform.childCount; i++)
            {
                LoserPositions.Add(LoserRoot.transform.GetChild(i).localPosition);
                Destroy(LoserRoot.transform.GetChild(i).gameObject);
            }

            // Registration comes last, so UIController only sees this controller once all four
            // position lists are filled.
            UIController.Instance.Cutscene = this;
        }

        /// <summary>
        /// Fills the four placements from breakDown.GetRowsForPosition(0..3), binds the Timeline,
        /// shows Root and finishes one real-time second later.
        /// </summary>
        public IEnumerator Open(BreakDownData breakDown)
        {
            // Timers are reset so an idle period or partial skip hold from an earlier showing does
            // not carry over.
            inactiveTime = 0;
            quitButtonTime = 0;

            // Destroy default characters.
            for (int i = 0; i < WinnerRoot.transform.childCount; i++)
            {
                Destroy(WinnerRoot.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < RunnerUpRoot.transform.childCount; i++)
            {
                Destroy(RunnerUpRoot.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < ThirdRoot.transform.childCount; i++)
            {
                Destroy(ThirdRoot.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < LoserRoot.transform.childCount; i++)
            {
                Destroy(LoserRoot.transform.GetChild(i).gameObject);
            }

            // Hide skip button
            SkipButtonAnimator.SetBool("ButtonEnabled", false);

            // The one-frame wait lets the deferred Destroy calls finish before new characters are
            // spawned under the same roots.
            yield return null;


            // Placement index of the best-placed non-computer player, or -1 if none. Because i
            // rises from 0, the first match is kept; a human first found at i = 2 leaves it at 2.
            int bestPlayerPosition = -1;
            for (int i = 0; i < 4; i++)
            {
                List<BreakDownData.BreakDownRow> Podium = breakDown.GetRowsForPosition(i);

                string position = string.Empty;

                GameObject positionRoot;
                List<Vector3> podiumPositions;
                // Only i = 3 reaches the default branch, because the loop stops at 4.
                switch (i)
                {
                    case 0:
                        {
                            positionRoot = WinnerRoot;
                            position = "Winner";
                            podiumPositions = WinnerPositions;
                            break;
                        }
                    case 1:
                        {
                            positionRoot = RunnerUpRoot;
                            position = "RunnerUp";
                            podiumPositions = RunnerUpPositions;
                            break;
                        }
                    case 2:
                        {
                            positionRoot = ThirdRoot;
                            position = "Third";
                            podiumPositions = ThirdPositions;
                            break;
                        }
                    default:
                        {
                            positionRoot = LoserRoot;
                            position = "Loser";
                            podiumPositions = LoserPositions;
                            break;
                        }
                }

                // Spawn respective amount of prefabs.
                // Put prefabs on correct location.
                // Bind prefabs to respective timeline tracks.
                for (int j = 0; j < Podium.Count; j++)
                {

                    if (bestPlayerPosition == -1 && !Podium[j].Player.IsComputer)
                    {
                        bestPlayerPosition = i;
                    }

                    GameObject prefab;

                    // Only first place uses the WinnerPrefab; every other placement spawns the
                    // InGamePrefab.
                    if (i == 0)
                    {
                        prefab = Podium[j].Player.Character.WinnerPrefab;
                    }
                    else
                    {
                        prefab = Podium[j].Player.Character.InGamePrefab;
                    }

                    // Spawn prefab
                    GameObject spawnedPrefab = GameObject.Instantiate(prefab, positionRoot.transform);
                    // Set prefab position
                    spawnedPrefab.transform.localPosition = podiumPositions[j];
                    // Set color of prefab based on team id.
                    // Ignoring Team5 as we are not using it here.
                    Material teamMaterial;
                    switch (Podium[j].Player.Flag)
                    {
                        case TeamFlag.Team1:
                            {
                                teamMaterial = Team1;
                                break;
                            }
                        case TeamFlag.Team2:
                            {
                                teamMaterial = Team2;
                                break;
                            }
                        case TeamFlag.Team3:
                            {
                                teamMaterial = Team3;
                                break;
                            }
                        default:
                            {
                                teamMaterial = Team4;
                                break;
                            }
                    }

                    // Only the first SkinnedMeshRenderer found gets the team material, in slot 0.
                    // Renderer.materials returns a copy of the array, so it must be assigned back
                    // to take effect.
                    SkinnedMeshRenderer skinnedMeshRenderer = spawnedPrefab.GetComponentInChildren<SkinnedMeshRenderer>();
                    if (skinnedMeshRenderer != null)
                    {
                        Material[] materials = skinnedMeshRenderer.materials;
                        materials[0] = teamMaterial;
                        skinnedMeshRenderer.materials = materials;
                    }

                    // The track name is the placement word plus a two-digit, one-based slot. For
                    // example, the second runner-up is "RunnerUp02". Every output with that stream
                    // name is bound to this character.
                    string trackName = position + string.Format("{0:00}", j + 1);
                    foreach (PlayableBinding item in Director.playableAsset.outputs)
                    {
                        if (item.streamName == trackName)
                        {
                            Director.SetGenericBinding(item.sourceObject, spawnedPrefab);
                        }
                    }

                }
            }

            // In single player the fanfare follows bestPlayerPosition: 0 gives gold, 1 or 2 gives
            // silver/bronze, and 3 or -1 gives no medal. In multiplayer it is always gold.
            foreach (PlayableBinding item in Director.playableAsset.outputs)
            {
                if (item.streamName == "Fanfare")
                {
                    if (PersistentApplicationManager.Instance.IsSingleplayer)
                    {
                        switch (bestPlayerPosition)
                        {
                            case 0:
                                Director.SetGenericBinding(item.sourceObject, FanfareGold);
                                break;

                            case 1:
                            case 2:
                                Director.SetGenericBinding(item.sourceObject, FanfareSilverBronze);
                                break;

                            default:
                                Director.SetGenericBinding(item.sourceObject, FanfareNoMetal);
                                break;
                        }

                    }
                    else
                    {
                        Director.SetGenericBinding(item.sourceObject, FanfareGold);
                    }
                }
            }

            // Root is shown only after all characters and tracks are bound.
            Root.SetActive(true);

            // Runs on its own, so the 15-second auto close is armed even after the caller stops
            // waiting on Open.
            StartCoroutine(AutoGoBack());

            // Anyone yielding on Open resumes one real-time second after Root is shown.
            yield return Opening();
        }

        private IEnumerator Opening()
        {
            yield return new WaitForSecondsRealtime(1f);
        }

        public IEnumerator Close()
        {
            yield return Closeing();
        }

        /// <summary>
        /// Root stays visible for one real-time second before it is hidden.
        /// </summary>
        private IEnumerator Closeing()
        {
            yield return new WaitForSecondsRealtime(1f);

            Root.SetActive(false);
        }

        private IEnumerator AutoGoBack()
        {
            // Real-time waiting keeps the 15 seconds counting even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(15);

            // Does nothing if Root was already hidden, for example after a skip followed by Close.
            if (Root.activeSelf)
                PersistentApplicationManager.Instance.StartCloseCutscene();
        }

        private void Update()
        {
            if (Root.activeSelf)
            {
                bool hasAxisInput = false;
                bool skipCutscene = false;
                // hasAxisInput is overwritten for each controller and the loop stops at the first
                // controller with input: any button, a joystick axis beyond ±0.2, or a mouse axis
                // delta beyond ±0.2.
                foreach (var controller in ReInput.controllers.Controllers)
                {
                    hasAxisInput = controller.GetAnyButton();
                    if (controller is Joystick)
                    {
                        Joystick joystick = controller as Joystick;
                        foreach (var axis in joystick.Axes)
                        {
                            if (axis.value < -0.2f || axis.value > 0.2f)
                            {
                                hasAxisInput = true;
                            }
                        }
                    }
                    if (controller is Mouse)
                    {
                        Mouse mouse = controller as Mouse;
                        foreach (var axis in mouse.Axes)
                        {
                            // Mouse axes use valueDelta, the per-frame movement, so a resting
                            // mouse does not count as input.
                            if (axis.valueDelta < -0.2f || axis.valueDelta > 0.2f)
                            {
                                hasAxisInput = true;
                            }
                        }
                    }
                    if (hasAxisInput)
                    {
                        break;
                    }
                }
                // The skip is held if any Rewired player holds "UISkipCutscene".
                foreach (Rewired.Player player in ReInput.players.AllPlayers)
                {
                    bool holdSkip = player.GetButton("UISkipCutscene");
                    if (holdSkip)
                    {
                        skipCutscene = true;
                        break;
                    }
                }
                // Any input shows the prompt and restarts the idle count; without input the prompt
                // hides after 3 seconds.
                if (hasAxisInput)
                {
                    SkipButtonAnimator.SetBool("ButtonEnabled", true);
                    inactiveTime = 0;
                }
                else
                {
                    inactiveTime += Time.deltaTime;
                    if (inactiveTime >= 3)
                    {
                        SkipButtonAnimator.SetBool("ButtonEnabled", false);
                    }
                }
                // The hold adds scaled frame time. The check is p > 1, so the hold must last
                // slightly over one second, and StartCloseCutscene is then called on every further
                // frame the hold continues.
                if (skipCutscene)
                {
                    quitButtonTime += Time.deltaTime;
                    float p = quitButtonTime / maxQuitButtonTime;
                    SetFill(p);
                    if (p > 1)
                    {
                        PersistentApplicationManager.Instance.StartCloseCutscene();
                    }
                    UISetter.SetPlayer(-1);
                }
                else
                {
                    // Releasing resets progress to 0, so short presses never add up to a skip.
                    quitButtonTime = 0;
                    float p = quitButtonTime / maxQuitButtonTime;
                    SetFill(p);
                }
            }
        }

        /// <summary>
        /// The value is passed to the animator as is; while the button is held past one second it
        /// exceeds 1.
        /// </summary>
        private void SetFill(float fill)
        {
            SkipButtonAnimator.SetFloat("FillProgress", fill);
        }

    }

}
