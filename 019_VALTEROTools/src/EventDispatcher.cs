/*
 * DispatchEvent passes any object to every Event subscriber in turn, invoking each one separately
 * so that a subscriber that throws is logged through Debug.LogException and the remaining
 * subscribers still run.
 */
using System;
using UnityEngine;

namespace VALTERO.Tools
{
	public class EventDispatcher
	{
		public delegate void EventDelegate(object e);

		public static event EventDelegate Event;

		public static void DispatchEvent<T>(T eventInstance)
		{
			if (EventDispatcher.Event != null)
			{
				var invokes = EventDispatcher.Event.GetInvocationList();

				for(int i = 0; i < invokes.Length; ++i)
				{
					try
					{
						EventDelegate d = invokes[i] as EventDelegate;
						d(eventInstance);
					}
					catch(Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
	}
}
