/*
 * Describes one callback message in sequential, 8-byte-packed layout: the user handle, callback
 * id, and parameter buffer pointer with its size.
 */
using System;
using System.Runtime.InteropServices;
#pragma warning disable 1591

namespace Steamworks
{
	[StructLayout(LayoutKind.Sequential, Pack=8)]
	public struct CallbackMsg_t
	{
		public int m_hSteamUser;
		public int m_iCallback;
		public IntPtr m_pubParam;
		public int m_cubParam;
	}

}
