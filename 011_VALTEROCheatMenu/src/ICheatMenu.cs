/*
 * Declares the two contracts of the cheat menu: a layout that is set up with panes, drawn each
 * frame and torn down, and the panes it shows.
 */
using JetBrains.Annotations;

namespace VALTERO.CheatMenu
{
    public interface ICheatMenuLayout
    {
        void SetupLayout(System.Collections.Generic.IEnumerable<ICheatMenuPane> panes);
        void DoLayout();
        void TeardownLayout();
    }

    [UsedImplicitly]
    public interface ICheatMenuPane
    {
        string Name { get; }
        bool IsApplicable { get; }

        void OnOpen();
        void OnClose();
        void OnGUI();
    }
}
