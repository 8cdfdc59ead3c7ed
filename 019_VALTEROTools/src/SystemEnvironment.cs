/*
 * Exposes the process command line as a static property on a Unity component type.
 */
using System;
using UnityEngine;

namespace VALTERO.Tools
{
	public class SystemEnvironment : MonoBehaviour
	{
		public static string CommandLine { get { return Environment.CommandLine; } }
	}
}
