/*
 * Collects every dispatched event into a queue from construction until Dispose, and DequeueEvent
 * hands them out in arrival order or returns null once the queue is empty.
 */
using System;
using System.Collections.Generic;

namespace VALTERO.Tools
{
	public class EventGatherer : IDisposable
	{
		Queue<object> mEvents = new Queue<object>();

		public EventGatherer()
		{
			EventDispatcher.Event += OnEvent;
		}

		void OnEvent(object e)
		{
			mEvents.Enqueue(e);
		}

		public object DequeueEvent()
		{
			if (mEvents.Count > 0)
				return mEvents.Dequeue();
			return null;
		}

		public void Dispose()
		{
			EventDispatcher.Event -= OnEvent;
			mEvents = null;
		}
	}
}
