namespace SportGamesCollection.UI.RewiredExt
{
    /// <summary>
    /// The pointer event type.
    /// </summary>
    public enum PointerEventType
    {
        /// <summary>
        /// The mouse.
        /// </summary>
        Mouse,

        /// <summary>
        /// The touch.
        /// </summary>
        Touch,
    }
}
