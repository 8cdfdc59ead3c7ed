/*
 * From OnEnable on, every frame, moves the slider by player 0's raw horizontal UI axis while this
 * object is selected. The input is scaled by unscaled frame time, so a fully held stick changes
 * the value by 1 per real second, even when time scale is 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SportGamesCollection.UI
{
	public class SliderInputHelper : MonoBehaviour
	{
		public Slider ToSlide;

		private bool isActive;
		private Rewired.Player player;

		private void OnEnable()
		{
			player = Rewired.ReInput.players.GetPlayer(0);
			StartCoroutine(UpdateInput());
		}

		private IEnumerator UpdateInput()
		{
			float input = 0;
			while (true)
			{
				isActive = EventSystem.current.currentSelectedGameObject == gameObject;
				input = Mathf.Clamp(player.GetAxisRaw("UIHorizontal"), -1, 1);
				if (isActive)
				{
					// Ignores readings within 0.01 of zero.
					if (input < -0.01f || input > 0.01f)
					{
						var modifyValue = input * Time.unscaledDeltaTime;
						ToSlide.value += modifyValue;
					}
				}

				yield return null;
			}
		}
	}
}
