/*
 * Plays the assigned audio source when its OnSelect is called, unless the IsMuted flag is set.
 */
using UnityEngine;

namespace BrireTec.Audio
{
	public class ButtonSound : MonoBehaviour
	{
		public AudioSource OnSelectAudio;

		private bool isMuted;

		public bool IsMuted
		{
			get
			{
				return isMuted;
			}
			set
			{
				isMuted = value;
			}
		}

		public void OnSelect()
		{
			if (!IsMuted)
			{
				OnSelectAudio.Play();
			}
		}
	}
}
