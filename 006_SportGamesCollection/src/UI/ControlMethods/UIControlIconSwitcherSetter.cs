/*
 * Applies one player id to every listed icon switcher; each switcher redoes its controller lookup
 * when assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace SportGamesCollection.UI.ControlMethods
{
	public class UIControlIconSwitcherSetter : MonoBehaviour
	{
		[FormerlySerializedAs("Swticher")]
		public List<UIControlIconSwitcher> Switcher = new List<UIControlIconSwitcher>();

		public void SetPlayer(int playerId)
		{
			foreach (var item in Switcher)
			{
				item.PlayerId = playerId;
			}
		}
	}
}
