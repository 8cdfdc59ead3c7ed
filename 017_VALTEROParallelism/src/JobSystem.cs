using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VALTERO.Parallelism
{
	/// <summary>
	/// A job system implementation that spawns worker threads; by default two fewer than the number of logical processors
	/// of the system, but at least two.
	/// <br/>
	/// It allows asynchronous job processing by adding any class that implements the <see cref="IJob"/> interface.<br/>
	/// Jobs are packages of work or tasks that can be processed asynchronously in parallel threads.
	/// </summary>
	public class JobSystem : IJobSystem
	{
		/// <summary>
		/// Doubly linked list that recycles removed elements through a free list at poolHead, so
		/// steady queueing does not allocate. It has no locking of its own; JobSystem locks on the
		/// instance.
		/// </summary>
		private class PooledLinkedList<T>
		{
			public class Element
			{
				public T Value;
				public Element Next;
				public Element Prev;
			}

			public PooledLinkedList() { }

			/// <summary>
			/// Counts live elements only, since it changes on alloc and dealloc. Volatile so it can
			/// be read outside the lock as a hint.
			/// </summary>
			volatile int count = 0;
			public int Count { get => count; }

			public Element First { get; private set; }

			/// <summary>
			/// Removes only the first match, so a job queued twice stays queued once.
			/// </summary>
			public bool Remove(T value)
			{
				var comparer = EqualityComparer<T>.Default;
				for (var iter = First; iter != null; iter = iter.Next)
				{
					if (comparer.Equals(iter.Value, value))
					{
						Unlink(iter);
						return true;
					}
				}
				return false;
			}

			void Unlink(Element element)
			{
				var next = element.Next;
				if (element.Prev != null)
					element.Prev.Next = next;
				if (next != null)
					next.Prev = element.Prev;

				if (ReferenceEquals(First, element))
					First = element.Next;

				DeallocElement(element);
			}

			public void AddLast(T value)
			{
				if (First == null)
				{
					First = AllocElement();
					First.Value = value;
				}
				else
				{
					// There is no tail pointer, so each append walks the whole queue.
					var last = First;
					while (last.Next != null)
						last = last.Next;

					last.Next = AllocElement();
					last.Next.Prev = last;
					last.Next.Value = value;
				}
			}

			public void RemoveFirst()
			{
				if (First != null)
					Unlink(First);
			}

			Element poolHead;

			Element AllocElement()
			{
				count++;
				Element ret = null;
				if (poolHead != null)
				{
					ret = poolHead;
					// The pool reuses Next as its link, so the new pool head's Prev is cleared.
					if (poolHead.Next != null) poolHead.Next.Prev = null;
					poolHead = poolHead.Next;

					ret.Next = null;
					ret.Prev = null;
				}
				else
				{
					ret = new Element();
				}
				return ret;
			}

			void DeallocElement(Element e)
			{
				count--;
				// Clearing Value keeps pooled elements from holding on to jobs.
				e.Value = default(T);

				e.Prev = null;
				e.Next = poolHead;
				if (poolHead != null)
					poolHead.Prev = e;
				poolHead = e;
			}
		}

		/// <summary>
		/// Internal queue to carry all given jobs for the asynchronous job system to be processed by an available worker.
		/// </summary>
		private PooledLinkedList<IJob> jobsToDoQueue = new PooledLinkedList<IJob>();
		/// <summary>
		/// List of the worker thread objects.
		/// </summary>
		protected Thread[] threads;
		/// <summary>
		/// An option to shut down all workers.
		/// </summary>
		private bool doAbortThreads;
		/// <summary>
		/// Signal to awake all workers from idle mode to check if they have to work on new tasks in the scheduler queue.
		/// </summary>
		private AutoResetEvent[] threadWakeupEvents;
		/// <summary>
		/// An option to name a job system.
		/// </summary>
		private string name;

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="name">An option to name a job system.</param>
		public JobSystem(string name)
		{
			this.name = name;
		}
		/// <summary>
		/// Default constructor.
		/// </summary>
		public JobSystem() : this("Unnamed")
		{ }
		/// <summary>
		/// Default destructor.
		/// </summary>
		~JobSystem()
		{
			Stop();
		}

		public void Start()
		{
			// For example, 8 logical processors give 6 workers, and 4 or fewer give 2.
			int workers = System.Math.Max(2, Environment.ProcessorCount - 2);
			Start(workers);
		}
		public void Start(int workers)
		{
			// A second Start is ignored even with a different worker count.
			if (threads != null)         // ignore multiple calls of this function
				return;

			doAbortThreads = false;
			threads = new Thread[workers];
			threadWakeupEvents = new AutoResetEvent[workers];

			for (int i = 0; i < threads.Length; i++)
			{
				threadWakeupEvents[i] = new AutoResetEvent(false);
				threads[i] = new Thread(DefaultWorkerThread);
				threads[i].Name = name + " Worker #" + i;
				threads[i].Start(i);
			}
		}
		public void Stop()
		{
			if (threads == null)
				return;

			// The flag must be set before waking the workers. An AutoResetEvent stays signalled
			// until consumed, so a worker busy draining still sees it afterwards and exits.
			doAbortThreads = true;
			WakeupThreads();
			for (int i = 0; i < threads.Length; i++)
			{
				// Blocks until each worker has drained the queue and left its loop.
				threads[i].Join();
				threads[i] = null;
			}
			threads = null;
		}

		#region Jobs
		/// <param name="j">Add an instance of an <see cref="IJob"/> class to be asynchronously processed by a job system worker.</param>
		public virtual void AddJob(IJob j)
		{
			EnqueueJob(j);
			// Wakes every worker, and those that find the queue empty go back to waiting.
			WakeupThreads();
		}
		/// <param name="jobs">Add an array of instances of type <see cref="IJob"/> class to be asynchronously processed by a job system worker each.</param>
		public virtual void AddJobs(IJob[] jobs)
		{
			EnqueueJobs(jobs);
			WakeupThreads();
		}
		public bool CancelJob(IJob j)
		{
			// A job that was already dequeued is no longer in the queue, so cancelling it returns
			// false even while it runs.
			if (j.IsWorkDone)
				return false;

			lock (jobsToDoQueue)
			{
				if (!jobsToDoQueue.Remove(j))
					return false;
			}

			return true;
		}
		private void EnqueueJob(IJob j)
		{
			lock (jobsToDoQueue)
			{
				jobsToDoQueue.AddLast(j);
			}
		}
		private void EnqueueJobs(IJob[] js)
		{
			lock (jobsToDoQueue)
			{
				foreach (IJob j in js)
					jobsToDoQueue.AddLast(j);
			}
		}
		/// <summary>
		/// Returns null when another thread took the last job after the unlocked Count check.
		/// </summary>
		protected virtual IJob DequeJob()
		{
			IJob ret = null;     // null if nothing available at this time

			lock (jobsToDoQueue)
			{
				if (jobsToDoQueue.Count > 0)
				{
					ret = jobsToDoQueue.First.Value;
					jobsToDoQueue.RemoveFirst();
				}
			}

			return ret;
		}
		private void WakeupThreads()
		{
			for (int i = 0; i < threads.Length; ++i)
				threadWakeupEvents[i].Set();
		}
		/// <inheritdoc/>
		public bool ScheduleTask()
		{
			if (jobsToDoQueue.Count > 0)
			{
				IJob nextJob = DequeJob();
				if (nextJob != null)
				{
					// On a thread that is not a worker, IndexOf gives -1, which becomes the job's
					// worker id.
					var threadId = Array.IndexOf(threads, Thread.CurrentThread);
					// There is a job available that we can work on
					WorkOnJob(nextJob, threadId);
					return true;
				}
			}

			return false;
		}
		protected virtual void WorkOnJob(IJob job, int threadId)
		{
			try
			{
				// Exceptions from Work are swallowed here.
				job.Work(threadId);
			}
			catch { }                // catch worker faults, in case that the work function itself is to be executed as a Task async.
		}

		void DefaultWorkerThread(object p)
		{
			int threadId = (int)p;

			IJob job = null;    // reference to a work package, a default Job class instance.

			while (true)
			{
				// wait until someone adds a job to the queue
				threadWakeupEvents[threadId].WaitOne();

				if (doAbortThreads)   // asked to stop?
					break;

				// Drains the queue before sleeping again; jobs added meanwhile are caught because
				// their wake-up stays signalled.
				while (jobsToDoQueue.Count > 0)
				{
					job = DequeJob();
					if (job != null)     // available?
					{
						WorkOnJob(job, threadId);
					}
				}
			} // not a busy wait: blocks on threadWakeupEvent.WaitOne();

		} // end of function
		#endregion // Jobs
	}
}
