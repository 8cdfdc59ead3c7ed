using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SportGamesCollection.UI
{
	/// <summary>
	/// We don't need directional inputs here. We're way more single-aixs.
	/// We don't want the slider to handle InputEvent.
	/// </summary>
	public class SliderWithoutInput : Slider
	{
		#region Instance methods

		/// <summary>
		/// Moves along the slider's own axis are swallowed so they never change its value.
		/// </summary>
		public override void OnMove(AxisEventData eventData)
		{
			if (direction == Direction.LeftToRight || direction == Direction.RightToLeft)
			{
				if (eventData.moveDir == MoveDirection.Right || eventData.moveDir == MoveDirection.Left) return;
			}
			else if (direction == Direction.TopToBottom || direction == Direction.BottomToTop)
			{
				if (eventData.moveDir == MoveDirection.Down || eventData.moveDir == MoveDirection.Up) return;
			}

			// Moves across the axis reach the base class, which keeps navigating to neighbouring
			// elements.
			base.OnMove(eventData);
		}

		#endregion
	}
}
