/*
 * Hosts the cheat menu as a Unity component: on Awake it creates one pane for each type from
 * Types.GetAllTypes that implements ICheatMenuPane, is neither abstract nor generic, and has a
 * public parameterless constructor. It then installs a CheatMenuLayout. The layout is set up with
 * the pane list while the component is enabled, torn down when it is disabled, and asked to draw
 * itself on every OnGUI call. Replacing Layout at runtime tears the old layout down before the new
 * one receives the panes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using VALTERO.CheatMenu.UnityLegacyGUI;
using VALTERO.Tools.Reflection;

namespace VALTERO.CheatMenu
{
    public class CheatMenu : MonoBehaviour
    {
        #region Nested type: ReplacementCheatMenuPane

        /// <summary>
        /// Stands in for a pane whose construction threw, so the failure appears as its own
        /// always-applicable tab showing the caught exception's message instead of aborting Awake.
        /// </summary>
        private class ReplacementCheatMenuPane : ICheatMenuPane
        {
            private string errorMessage;
            private string name;

            public ReplacementCheatMenuPane(string name, string errorMessage)
            {
                this.name = name;
                this.errorMessage = errorMessage;
            }

            #region ICheatMenuPane Members

            public bool IsApplicable
            {
                get { return true; }
            }

            public string Name
            {
                get { return name; }
            }

            public void OnClose()
            {
            }

            public void OnGUI()
            {
                GUILayout.Label(errorMessage);
            }

            public void OnOpen()
            {
            }

            #endregion
        }

        #endregion

        private ICheatMenuLayout currentLayout;
        private List<ICheatMenuPane> panes = new List<ICheatMenuPane>();

        public ICheatMenuLayout Layout
        {
            get { return currentLayout; }
            set
            {
                // Setup and teardown run here only while the component is enabled; when it is
                // disabled, OnEnable does the setup later with the stored layout.
                if (currentLayout != value)
                {
                    if (currentLayout != null && enabled)
                        currentLayout.TeardownLayout();

                    currentLayout = value;

                    if (currentLayout != null && enabled)
                        currentLayout.SetupLayout(panes);
                }
            }
        }

        private void Awake()
        {
            // Find all the types that can be cheat menu panes.
            var paneTypes = from type in Types.GetAllTypes()
                            where typeof (ICheatMenuPane).IsAssignableFrom(type) && !type.IsAbstract &&
                                  !type.IsGenericType && type.GetConstructor(Type.EmptyTypes) != null
                            select type;

            foreach (var type in paneTypes)
            {
                ICheatMenuPane pane;
                try
                {
                    pane = (ICheatMenuPane) Activator.CreateInstance(type);
                }
                catch (Exception e)
                {
                    // Couldn't create the pane - fake it up with a replacement one.
                    pane = new ReplacementCheatMenuPane(type.Name, e.Message);
                }

                // Replacement panes are added too, so the list keeps one entry per discovered
                // type.
                panes.Add(pane);
            }

            Layout = new CheatMenuLayout();
        }

        private void OnEnable()
        {
            if (currentLayout != null)
                currentLayout.SetupLayout(panes);
        }

        private void OnDisable()
        {
            if (currentLayout != null)
                currentLayout.TeardownLayout();
        }

        private void OnGUI()
        {
            if (currentLayout != null)
                currentLayout.DoLayout();
        }
    }
}
