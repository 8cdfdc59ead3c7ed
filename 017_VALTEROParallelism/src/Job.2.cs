using UnityEngine;

namespace VALTERO.Parallelism
{
	/// <summary>
	/// Abstract class as the base class for providing a work package, a job, for the job system (<seealso cref="JobSystem"/>)
	/// </summary>
	public abstract class Job : IJob
	{
		/// <summary>
		/// Flag to state if the Work() function was executed. This can be used to prevent deadlock of the worker thread.
		/// </summary>
		protected volatile bool isWorkDone = false;
		/// <summary>
		/// An option to provide a name for this job instance for debugging purposes or logging the execution flow.<br/>
		/// See also <see cref="IJob.ToString"/>
		/// </summary>
		protected string name;

		/// <summary>
		/// Main work function to be implemented for specific Job types.
		/// </summary>
		protected abstract void PerformWork();

		/// <summary>
		/// Default constructor without a name.
		/// </summary>
		public Job() { }
		/// <summary>
		/// Constructor that sets a name for this job.
		/// </summary>
		public Job(string Name)
		{
			name = Name;
		}

		/// <inheritdoc/>
		public bool IsWorkDone { get => isWorkDone; }
		/// <inheritdoc/>
		public void Work(int workerThreadId)
		{
			// The worker id is not handed on to PerformWork.
			PerformWork();
			// Set only after PerformWork returns, so a job whose PerformWork throws keeps
			// IsWorkDone false.
			isWorkDone = true;
		}
		/// <inheritdoc/>
		public override string ToString()
		{
			// A null or empty name is shown as "Unknown".
			return string.IsNullOrEmpty(name) ? "Unknown" : name;
		}
	}
}
