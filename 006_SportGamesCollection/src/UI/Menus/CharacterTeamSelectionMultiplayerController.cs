using Rewired;
using SportGamesCollection.GameLogic;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    /// <summary>
    /// Join screen for multiplayer. Slot i belongs to Rewired player i and gets the i-th joystick;
    /// slot 0 is the player who came from the main menu and has joined already. A player joins with
    /// UISubmit, picks a character with UIHorizontal and a team with the slot's TeamSelection, and
    /// is ready after a second UISubmit (UICancel takes the ready state back). Once at least two
    /// players have joined and all of them are ready, player 0 goes forward with
    /// UIAlternativButton1 or the forward button.
    /// </summary>
    public class CharacterTeamSelectionMultiplayerController : MonoBehaviour
    {
        [Serializable]
        public class PlayerSlot
        {
            /// <summary>Shown while the slot is free.</summary>
            public GameObject JoinInfo;
            /// <summary>Shown once the slot has joined; holds the slot's pickers.</summary>
            public GameObject SelectionRoot;
            /// <summary>Shown while the slot is ready.</summary>
            public GameObject ReadyInfo;
            /// <summary>Started by this controller on joining, so its ActiveOnEnable is off.</summary>
            public TeamSelection Team;
            /// <summary>One entry per available character; only the chosen one is active.</summary>
            public List<GameObject> Characters = new List<GameObject>();

            [NonSerialized] public bool IsJoined;
            [NonSerialized] public bool IsReady;
            [NonSerialized] public int Character;
        }

        public const int MinimumPlayerCount = 2;

        public Animator MenuChange;
        public GameObject Root;
        public SelectionTarget ToSelect;
        public AudioSource ClickSound;

        public List<PlayerSlot> Slots = new List<PlayerSlot>();

        /// <summary>
        /// Forward button hints, active only while the players can go forward.
        /// </summary>
        public List<GameObject> ForwardInfo = new List<GameObject>();

        bool isOpen;
        bool inputActive;

        /// <summary>
        /// Every slot but the first starts free. The main menu gave all joysticks to player 0, so
        /// they are handed out again here, one per slot; the keyboard stays with player 0.
        /// </summary>
        public IEnumerator Open()
        {
            int joystickIndex = 0;
            foreach (Joystick joystick in ReInput.controllers.Joysticks)
            {
                if (joystickIndex < this.Slots.Count)
                {
                    ReInput.players.GetPlayer(joystickIndex).controllers.AddController(joystick, true);
                }
                joystickIndex++;
            }

            for (int i = 0; i < this.Slots.Count; i++)
            {
                PlayerSlot slot = this.Slots[i];
                slot.IsJoined = false;
                slot.IsReady = false;
                slot.Character = 0;
            }

            this.Slots[0].IsJoined = true;

            yield return this.Show();
        }

        /// <summary>
        /// Shows the screen again as it was left, after the players chose not to leave it.
        /// </summary>
        public IEnumerator Resume()
        {
            yield return this.Show();
        }

        /// <summary>
        /// Input is taken only after the opening delay, so a press from the last screen does not
        /// join or ready anyone.
        /// </summary>
        IEnumerator Show()
        {
            this.Root.SetActive(true);
            this.MenuChange.SetBool("Enable", true);

            if (!this.isOpen)
            {
                this.isOpen = true;
                UIController.Instance.MenuBackground.Open();
            }

            for (int i = 0; i < this.Slots.Count; i++)
            {
                this.UpdateSlot(i);
                // The pickers stopped when the root was hidden; joined players still choosing get
                // theirs back.
                if (this.Slots[i].IsJoined && !this.Slots[i].IsReady)
                {
                    this.Slots[i].Team.EnableSelection(i);
                }
            }

            yield return this.Opening();

            this.inputActive = true;
        }

        IEnumerator Opening()
        {
            yield return new WaitForSecondsRealtime(1.0f);
        }

        public void SelectDefaultButton()
        {
            this.ToSelect.SelectTarget();
        }

        public IEnumerator Close()
        {
            this.inputActive = false;
            this.MenuChange.SetBool("Enable", false);
            yield return this.Closeing();
        }

        IEnumerator Closeing()
        {
            yield return new WaitForSecondsRealtime(1.0f);

            if (this.isOpen)
            {
                UIController.Instance.MenuBackground.Close();
                this.isOpen = false;
            }

            this.Root.SetActive(false);
        }

        private void OnEnable()
        {
            this.StartCoroutine(this.ConnectToUIController());
        }

        IEnumerator ConnectToUIController()
        {
            while (UIController.Instance == null)
            {
                yield return null;
            }

            UIController.Instance.CharacterTeamSelectionMultiplayer = this;
        }

        private void Update()
        {
            if (!this.inputActive)
            {
                return;
            }

            for (int i = 0; i < this.Slots.Count; i++)
            {
                PlayerSlot slot = this.Slots[i];
                Player player = ReInput.players.GetPlayer(i);

                if (!slot.IsJoined)
                {
                    if (player.GetButtonDown("UISubmit"))
                    {
                        this.ClickSound.Play();
                        slot.IsJoined = true;
                        this.UpdateSlot(i);
                        slot.Team.EnableSelection(i);
                    }
                }
                else if (slot.IsReady)
                {
                    if (player.GetButtonDown("UICancel"))
                    {
                        this.ClickSound.Play();
                        slot.IsReady = false;
                        slot.Team.EnableSelection(i);
                        this.UpdateSlot(i);
                    }
                }
                else if (player.GetButtonDown("UISubmit"))
                {
                    this.ClickSound.Play();
                    slot.IsReady = true;
                    slot.Team.TeamSelected = true;
                    slot.Team.FinishSelection();
                    this.UpdateSlot(i);
                }
                else if (player.GetButtonDown("UICancel"))
                {
                    // Only the first player can leave the screen.
                    if (i == 0)
                    {
                        this.ClickSound.Play();
                        this.GoBack();
                        return;
                    }
                }
                else if (player.GetButtonDown("UIHorizontal"))
                {
                    this.ChangeCharacter(i, 1);
                }
                else if (player.GetNegativeButtonDown("UIHorizontal"))
                {
                    this.ChangeCharacter(i, -1);
                }
            }

            this.UpdateForwardInfo();

            if (ReInput.players.GetPlayer(0).GetButtonDown("UIAlternativButton1"))
            {
                this.GoForward();
            }
        }

        /// <summary>
        /// Steps through the characters and wraps at both ends.
        /// </summary>
        void ChangeCharacter(int slotIndex, int step)
        {
            PlayerSlot slot = this.Slots[slotIndex];
            int count = slot.Characters.Count;
            if (count == 0)
            {
                return;
            }

            slot.Character = (slot.Character + step + count) % count;
            this.UpdateSlot(slotIndex);
        }

        void UpdateSlot(int slotIndex)
        {
            PlayerSlot slot = this.Slots[slotIndex];
            slot.JoinInfo.SetActive(!slot.IsJoined);
            slot.SelectionRoot.SetActive(slot.IsJoined);
            slot.ReadyInfo.SetActive(slot.IsReady);

            for (int i = 0; i < slot.Characters.Count; i++)
            {
                slot.Characters[i].SetActive(i == slot.Character);
            }
        }

        void UpdateForwardInfo()
        {
            bool canGoForward = this.CanGoForward();
            foreach (GameObject info in this.ForwardInfo)
            {
                info.SetActive(canGoForward);
            }
        }

        public bool CanGoForward()
        {
            int joined = 0;
            foreach (PlayerSlot slot in this.Slots)
            {
                if (slot.IsJoined)
                {
                    if (!slot.IsReady)
                    {
                        return false;
                    }
                    joined++;
                }
            }

            return joined >= MinimumPlayerCount;
        }

        public void GoBack()
        {
            PersistentApplicationManager.Instance.StartSwitchFromCharacterTeamSelectionMultiPlayerToMainMenu();
        }

        /// <summary>
        /// Builds one player per joined slot, in slot order: the slot gives the Rewired player and
        /// the flag colour, the team picker the icon.
        /// </summary>
        public void GoForward()
        {
            if (!this.inputActive || !this.CanGoForward())
            {
                return;
            }

            this.ClickSound.Play();
            this.inputActive = false;

            List<BaseGameLogicMode.PlayerDescription> players = new List<BaseGameLogicMode.PlayerDescription>();
            for (int i = 0; i < this.Slots.Count; i++)
            {
                PlayerSlot slot = this.Slots[i];
                if (!slot.IsJoined)
                {
                    continue;
                }

                players.Add(new BaseGameLogicMode.PlayerDescription
                {
                    Character = PersistentApplicationManager.Instance.GetCharacter(slot.Character),
                    ControllingReWiredPlayerId = i,
                    IsComputer = false,
                    Name = string.Format("P{0}", i + 1),
                    InvertYAxis = false,
                    Flag = i,
                    Icon = slot.Team.CurrentSelection
                });
            }

            PersistentApplicationManager.Instance.StartSwitchFromCharacterTeamSelectionMultiPlayerToDisciplineSelectionMultiplayer(players);
        }
    }
}
