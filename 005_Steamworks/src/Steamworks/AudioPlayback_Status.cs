/*
 * Enumerates audio playback states as explicit ints, with zero meaning undefined.
 */
#pragma warning disable 1591

namespace Steamworks
{
	public enum AudioPlayback_Status : int
	{ 
        AudioPlayback_Undefined = 0,
        AudioPlayback_Playing = 1,
        AudioPlayback_Paused = 2,
        AudioPlayback_Idle = 3,
 	}
}
