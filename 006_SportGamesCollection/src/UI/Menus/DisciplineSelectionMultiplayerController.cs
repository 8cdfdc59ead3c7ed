/*
 * Runs the multiplayer discipline selection, where the first player builds a playlist of up to
 * twelve disciplines. Open does nothing while the menu is open. Otherwise it clears the playlist,
 * shows the menu, limits the UI input module to the first player's Rewired player, and after a
 * one-second wait listens for cancel and forward. Add and remove calls change the playlist and
 * redraw the slots and the forward state through UpdateDisciplineList. Going forward hands players
 * and playlist to the application manager, and Close stops the listeners and lets all Rewired
 * players drive the UI again.
 */
using System.Collections;
using System.Collections.Generic;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.Localization;
using SportGamesCollection.UI.ControlMethods;
using SportGamesCollection.UI.RewiredExt;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VALTERO.Localization;
using Rewired;

namespace SportGamesCollection.UI.Menus
{
    public class DisciplineSelectionMultiplayerController : DisciplineOnSelectReceiver
    {
        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public AudioSource ClickSound;
        public TextMeshProUGUI Title;
        public Button ForwardBtn;
        public UIControlIconSwitcherSetter ControlIconSetter;
        private bool isOpen = false;

        public List<DisciplineListItem> DisciplineListItems = new List<DisciplineListItem>();
        public List<GameObject> ForwardInfo = new List<GameObject>();
        public List<TextMeshProUGUI> RemoveAddText = new List<TextMeshProUGUI>();

        /// <summary>
        /// Set by Open. players[0] decides which Rewired player controls this menu, so the list
        /// must not be empty.
        /// </summary>
        private List<BaseGameLogicMode.PlayerDescription> players = null;
        /// <summary>
        /// The playlist in order; slot i of DisciplineListItems shows entry i.
        /// </summary>
        private List<DisciplineData> currentDisciplineList = new List<DisciplineData>();

        // Custom Rewired GamePlayer based on number of players
        private Rewired.Player rewiredPlayer;

        private IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.DisciplineSelectionMultiplayer = this;
        }

        private void OnEnable()
        {
            StartCoroutine(ConnectToUIController());
        }

        private void GetRewiredPlayer()
        {
            rewiredPlayer = ReInput.players.GetPlayer(players[0].ControllingReWiredPlayerId);
        }

        public IEnumerator Open(List<BaseGameLogicMode.PlayerDescription> players)
        {
            if (!isOpen)
            {
                isOpen = true;

                Root.SetActive(true);
                MenuChange.SetBool("Enable", true);

                // Clearing first means every opening starts with an empty playlist, a disabled
                // forward button and hidden forward info.
                currentDisciplineList.Clear();
                UIController.Instance.MenuBackground.Open();
                UpdateDisciplineList();

                this.players = players;
                GetRewiredPlayer();

                CheckForwardButtonVisibility();

                // Only the first player's Rewired id is given to the input module and the control
                // icon setter, so other controllers cannot move the selection. Close turns
                // UseAllRewiredGamePlayers back on.
                if (EventSystem.current != null)
                {
                    RewiredStandaloneInputModuleExtended mod = EventSystem.current.currentInputModule as RewiredStandaloneInputModuleExtended;
                    mod.UseAllRewiredGamePlayers = false;
                    int[] playerIds = new int[] { players[0].ControllingReWiredPlayerId };
                    mod.RewiredPlayerIds = playerIds;
                    ControlIconSetter.SetPlayer(playerIds[0]);
                }

                // Listeners are added after the opening wait, so neither cancel nor forward is
                // handled during the transition.
                yield return Opening();
                EnableInput();
            }
        }

        private IEnumerator Opening()
        {
            yield return new WaitForSecondsRealtime(1f);
        }

        public void SelectDefaultButton()
        {
            ToSelect.SelectTarget();
        }

        /// <summary>
        /// Input is removed before the closing wait, and the module returns to all players at once
        /// rather than after the animation.
        /// </summary>
        public IEnumerator Close()
        {
            MenuChange.SetBool("Enable", false);
            DisableInput();

            if (EventSystem.current != null)
            {
                RewiredStandaloneInputModuleExtended mod = EventSystem.current.currentInputModule as RewiredStandaloneInputModuleExtended;
                mod.UseAllRewiredGamePlayers = true;
            }

            yield return Closeing();
        }

        private IEnumerator Closeing()
        {
            yield return new WaitForSecondsRealtime(1f);

            if (isOpen)
            {
                UIController.Instance.MenuBackground.Close();
                isOpen = false;
            }

            Root.SetActive(false);
        }

        public void OnBackUpdate(InputActionEventData data)
        {
            ClickSound.Play();
            GoBack();
        }

        public void GoBack()
        {
            PersistentApplicationManager.Instance.StartSwitchFromDisciplineSelectionMultiplayerToCharacterTeamSelectionMultiPlayer();
        }

        public void OnGoForwardUpdate(InputActionEventData data)
        {
            GoForward();
        }

        /// <summary>
        /// Both listeners are removed here together and added together by EnableInput, using the
        /// player fetched in Open.
        /// </summary>
        public void DisableInput()
        {
            rewiredPlayer.RemoveInputEventDelegate(OnBackUpdate);
            rewiredPlayer.RemoveInputEventDelegate(OnGoForwardUpdate);
        }

        public void EnableInput()
        {
            rewiredPlayer.AddInputEventDelegate(OnBackUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "UICancel");
            rewiredPlayer.AddInputEventDelegate(OnGoForwardUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "UIAlternativButton1");

        }

        /// <summary>
        /// With an empty playlist, forward does nothing, not even the click sound.
        /// </summary>
        public void GoForward()
        {
            if (currentDisciplineList.Count > 0)
            {
                ClickSound.Play();
                PersistentApplicationManager.Instance.StartSwitchFromDisciplineSelectionMultiplayerToStartGame(players, currentDisciplineList);
            }
        }

        public override void OnSelectDiscipline(DisciplineData data)
        {
            Title.text = Localizer.Translated(data.Description.Title);
        }

        /// <summary>
        /// At twelve entries the new discipline is dropped, but the slots are still redrawn.
        /// Nothing checks for duplicates.
        /// </summary>
        public void AddDiscipline(DisciplineData data)
        {
            if (currentDisciplineList.Count < 12)
            {
                currentDisciplineList.Add(data);
            }
            UpdateDisciplineList();
        }

        /// <summary>
        /// Slots past the playlist's end are shown empty and disabled, and entries beyond the
        /// number of slots are kept but not shown. The forward button state is refreshed
        /// afterwards.
        /// </summary>
        private void UpdateDisciplineList()
        {
            for (int i = 0; i < DisciplineListItems.Count; i++)
            {
                if (i < currentDisciplineList.Count)
                {
                    DisciplineListItems[i].SetDiscipline(currentDisciplineList[i]);
                }
                else
                {
                    DisciplineListItems[i].SetDiscipline(null);
                }
            }

            CheckForwardButtonVisibility();
        }

        /// <summary>
        /// A position at or past the end changes nothing except a redraw. After a removal, if the
        /// position now lies past the end, selection moves to the previous slot, or to the default
        /// button once the list is empty. With three entries, removing index 2 selects slot 1.
        /// Removing index 0 of one selects the default button. Removing index 0 of three keeps slot
        /// 0 selected, which now shows the next discipline.
        /// </summary>
        public void RemoveDiscipline(int pos)
        {
            if (pos < currentDisciplineList.Count)
            {
                currentDisciplineList.RemoveAt(pos);

                EventSystem eventSystem = EventSystem.current;

                if (eventSystem != null && currentDisciplineList.Count <= pos)
                {
                    if (pos != 0)
                    {
                        // select last element
                        eventSystem.SetSelectedGameObject(DisciplineListItems[pos - 1].gameObject);
                    }
                    else
                    {
                        // select default button
                        SelectDefaultButton();
                    }
                }
            }
            UpdateDisciplineList();
        }

        /// <summary>
        /// Forward is usable, and its hint objects visible, only while the playlist has at least
        /// one entry.
        /// </summary>
        private void CheckForwardButtonVisibility()
        {
            if (currentDisciplineList.Count > 0)
            {
                ForwardBtn.interactable = true;
                foreach (GameObject obj in ForwardInfo)
                {
                    obj.SetActive(true);
                }
            }
            else
            {
                ForwardBtn.interactable = false;
                foreach (GameObject obj in ForwardInfo)
                {
                    obj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Sets every add/remove label to Remove when a playlist slot is selected and to Add
        /// otherwise.
        /// </summary>
        public void OnSelectButton(bool isPlaylistItem)
        {
            foreach (TextMeshProUGUI text in RemoveAddText)
            {
                if (isPlaylistItem)
                {
                    text.text = Localizer.Translated(Terms.UI.ButtonText.Remove);
                }
                else
                {
                    text.text = Localizer.Translated(Terms.UI.ButtonText.Add);
                }
            }
        }
    }
}
