namespace SportGamesCollection.UI.GameUI.VerticalJump
{
	/// <summary>
	/// Names for the way the list of heights is stepped through in the height choice.
	/// </summary>
	public static class VerticalJumpChooseHeightListUI
	{
		/// <summary>
		/// Each direction is the step, in centimetres, that VerticalJumpChooseHeightUIController.Show
		/// takes. Vertical jump heights are kept even, so one entry of the list is 2 cm, the same
		/// step the high jump passes.
		/// </summary>
		public static class Direction
		{
			public const int Bottom2Top = 2;
		}
	}
}
