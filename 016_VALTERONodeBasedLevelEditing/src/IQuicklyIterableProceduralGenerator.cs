namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// A generator that can switch to a cheaper output while it is being edited interactively.
    /// </summary>
    public interface IQuicklyIterableProceduralGenerator
    {
        void BeginQuickIteration();
        void EndQuickIteration();
    }
}
