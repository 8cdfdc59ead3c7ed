// Stand-in for the System.Text.Formatting library (not to be had here): the one interface that
// VALTERO.Tools.DistanceValue names. Nothing calls a member of it.
namespace System.Text.Formatting {
    public interface IStringFormattable {
    }
}
