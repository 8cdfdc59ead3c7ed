/*
 * On platforms listed in DisableOnPlatforms, turns off mouse and touch handling in the Rewired
 * input module during Awake and clears the mouse and keyboard flags of every Rewired player. It
 * clears those flags again each time a controller connects. On other platforms it changes nothing
 * and subscribes to no event.
 */
using System;
using Rewired;
using Rewired.Components;
using SportGamesCollection.UI.RewiredExt;
using VALTERO.Logging;
using UnityEngine;

namespace SportGamesCollection.UI
{
    public class DisableMouseInputOnCertainPlatforms : MonoBehaviour
    {
        public RewiredStandaloneInputModuleExtended InputModule;
        public RuntimePlatform[] DisableOnPlatforms;

        private RuntimePlatform CurrentPlatform => Application.platform;
        /// <summary>
        /// True when the running platform appears anywhere in DisableOnPlatforms; Array.IndexOf
        /// returns -1 when it is absent.
        /// </summary>
        private bool ApplyOnCurrentPlatform => Array.IndexOf(DisableOnPlatforms, CurrentPlatform) >= 0;

        static readonly ILogContext Log = new LogContext("DisableMouseInputOnCertainPlatforms");

        void Awake()
        {
            if (ApplyOnCurrentPlatform)
            {
                InputModule.allowMouseInput = false;
                InputModule.allowMouseInputIfTouchSupported = false;
                InputModule.allowTouchInput = false;
                InputModule.PlayerMice = null;

                DisableMouseAndKeyboardForAllPlayers();
                // The handler is subscribed only on matching platforms, so each later connection
                // clears the players' mouse and keyboard flags again.
                ReInput.ControllerConnectedEvent += OnNewControllerConnected;
            }
        }

        private static void DisableMouseAndKeyboardForAllPlayers()
        {
            foreach (var player in ReInput.players.AllPlayers)
            {
                player.controllers.hasMouse = false;
                player.controllers.hasKeyboard = false;
            }
        }

        private void OnNewControllerConnected(ControllerStatusChangedEventArgs obj)
        {
            // The looked-up controller is used only for the log line; the flags are cleared for
            // all players whichever controller connected.
            var controller = ReInput.controllers.GetController(obj.controllerType, obj.controllerId);
            Log.I("New controller connected: {0} ({1})", controller.name, controller.hardwareName);
            DisableMouseAndKeyboardForAllPlayers();
        }
    }
}
