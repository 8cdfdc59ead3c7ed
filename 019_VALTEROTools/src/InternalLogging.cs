/*
 * Mirrors every Unity log message into a timestamped file in the persistent data folder. A lazily
 * created singleton hooks Application.logMessageReceived, prunes older log files and hands each
 * message to a background writer thread. That thread batches the queued items and appends them to
 * the file, and it is stopped and the hook removed when the application domain unloads.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using UnityEngine;

namespace VALTERO.Tools
{
	public class InternalLogging
	{
		#region Log Writer
		public struct LogItem
		{
			public DateTime time;
			public string condition;
			public string stackTrace;
			public LogType type;
		}

		public interface ILogWriter : IDisposable
		{
			void Write(LogItem line);
			void Pause();
			void Resume();
		}

		/// <summary>
		/// Producer-consumer writer: Write enqueues under a lock and signals an auto-reset event.
		/// The thread then wakes, drains the whole queue into a local batch and appends the batch
		/// with a single file open.
		/// </summary>
		private class AsyncLogWriter : ILogWriter
		{
			private Thread logWriter;
			private Queue<LogItem> logQueue = new Queue<LogItem>();
			private AutoResetEvent wakeUp = new AutoResetEvent(false);
			private volatile bool quit = false;
			private volatile bool pause = false;
			private volatile bool paused = false;

			private string logFilePath;

			public AsyncLogWriter(string logFilePath)
			{
				this.logFilePath = logFilePath;
				quit = false;
				logWriter = new Thread(new ParameterizedThreadStart(this.WriterThread));
				logWriter.IsBackground = true;
				logWriter.Start();
			}

			/// <summary>
			/// Blocks the caller until the writer thread confirms it is paused, signalling again
			/// every 25 ms because the thread only checks the flag after it wakes.
			/// </summary>
			public void Pause()
			{
				if (pause)
					return;

				pause = true;
				while (!paused)
				{
					wakeUp.Set();
					Thread.Sleep(25);
				}
			}

			public void Resume()
			{
				if (!pause)
					return;

				pause = false;
				while(paused)
				{
					wakeUp.Set();
					Thread.Sleep(25);
				}
			}

			void WriterThread(object s)
			{
				List<LogItem> toLog = new List<LogItem>();

				while (true)
				{
					wakeUp.WaitOne();								// wait until more work is available

					if (quit)
						return;

					// Pause handshake: paused tells Pause and Resume that this thread has seen the
					// flag, and while paused the thread ignores wake-ups until pause is cleared.
					if (pause)
					{
						paused = true;
						while (true)
						{
							wakeUp.WaitOne();						// wait until we are resumed
							if (!pause)
								break;
						}
						paused = false;
					}

					lock (logQueue)									// grab the logQueue
					{
						while (logQueue.Count > 0)
							toLog.Add(logQueue.Dequeue());
					}

					try
					{
						using (TextWriter file = new StreamWriter(new FileStream(logFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write)))
						{
							// Reserves about 128 characters per item, so a batch of 10 items
							// starts with a capacity of 1280.
							StringBuilder sb = new StringBuilder(toLog.Count << 7);
							foreach (LogItem li in toLog)
							{
								if (li.type == LogType.Exception)
								{
									// The log type is right-aligned in 12 characters, and only
									// exceptions carry the stack trace block.
									sb.AppendFormat("[{0,12}] {1} {2}\n>> STACKTRACE\n{3}\n<< STACKTRACE\n", li.type, li.time.ToLongTimeString(), li.condition, li.stackTrace);
								}
								else
								{
									sb.AppendFormat("[{0,12}] {1} {2}\n", li.type, li.time.ToLongTimeString(), li.condition);
								}
							}
							file.Write(sb.ToString());
						}
					}
					catch (Exception)
					{
						// If the file cannot be opened or written, the batch is queued again
						// behind a marker item and attempted on a later wake-up.
						lock (logQueue)								// put elements back in queue in the correct order
						{
							logQueue.Enqueue(new LogItem() { condition = "RESTART LOG QUEUE" });
							foreach (LogItem toConvert in toLog)	// put logged items back into log queue because log failed
							{
								logQueue.Enqueue(toConvert);
							}
						}
					}
					toLog.Clear();
				}
			}
				
			public void Write(LogItem line)
			{
				if (disposedValue)
					throw new ObjectDisposedException("LogWriter");

				lock (logQueue)
				{
					logQueue.Enqueue(line);
					wakeUp.Set();
				}
			}

			#region IDisposable Support
			private bool disposedValue = false;

			protected virtual void Dispose(bool disposing)
			{
				if (!disposedValue)
				{
					if (disposing)
					{
						// The writer thread must leave the pause loop before it can see quit, so
						// it is resumed first; Join then waits for the thread to exit.
						if (pause)
							Resume();
						quit = true;
						wakeUp.Set();
						logWriter.Join();
						logWriter = null;
					}
					disposedValue = true;
				}
			}

			public void Dispose()
			{
				Dispose(true);
			}
			#endregion
		}
		#endregion
			
		private string mCurrentLogFilePath;
		private string logPrefix = "lastRun";
		private ILogWriter writer;
		/// <summary>
		/// Persisted in PlayerPrefs with a default of 5, and the count includes the new file.
		/// </summary>
		public static int MaxLogFilesToKeep { get { return PlayerPrefs.GetInt("Logging.MaxLogFilesToKeep", 5); } set { PlayerPrefs.SetInt("Logging.MaxLogFilesToKeep", value); } }

		/// <summary>
		/// Old files are sorted newest-first and deleted from index MaxLogFilesToKeep - 1 onward.
		/// With the default of 5 and seven old files, indices 4 to 6 are removed, leaving four old
		/// files plus the new one.
		/// </summary>
		protected InternalLogging()
		{
			// hook up to the log-system of unity
			Application.logMessageReceived += this.HandleLog;

			// clean up old stuff
			string[] log_files = Directory.GetFiles(Application.persistentDataPath, logPrefix + "*.log");

			// sort by creation time
			Array.Sort(log_files, (left, right) => (File.GetCreationTimeUtc(right).CompareTo(File.GetCreationTimeUtc(left))));

			// ignore first MaxLogFilesToKeep - 1
			for (int i = MaxLogFilesToKeep - 1; i < log_files.Length; ++i)
			{
				File.Delete(log_files[i]);
			}

			// The file name is the prefix followed by the local time down to seconds.
			// FileMode.Create below truncates any file that already has that name.
			mCurrentLogFilePath = string.Format("{0}/{1}-{2:dd-MM-yyyy-HH-mm-ss}.log", Application.persistentDataPath, logPrefix, DateTime.Now);

			// make sure we destroy the old log
			using (var sw = new StreamWriter(new FileStream(mCurrentLogFilePath, FileMode.Create, FileAccess.Write))) {};

			// open the logging stream
			writer = new AsyncLogWriter(mCurrentLogFilePath);

			// release the hook and the writer thread when the domain goes away
			AppDomain.CurrentDomain.DomainUnload += this.OnDomainUnload;
		}

		private void OnDomainUnload(object sender, EventArgs e)
		{
			Application.logMessageReceived -= this.HandleLog;
			writer.Dispose();
		}

		static InternalLogging gLogging;
		/// <summary>
		/// Creates the single instance on first access to the type, which LogFormat triggers
		/// through Instance.
		/// </summary>
		static InternalLogging ()
		{
			if (gLogging == null)
			{
				gLogging = new InternalLogging();
			}
		}

		public string CurrentLogFilePath { get { return mCurrentLogFilePath; } }
		public ILogWriter Writer { get { return writer; } }

		/// <summary>
		/// Runs when play starts and touches the class, which creates the logger and its hook
		/// early.
		/// </summary>
		[UnityEngine.RuntimeInitializeOnLoadMethodAttribute]
		static void InitializeLogging()
		{
			LogFormat("Log started");
		}

		void HandleLog(string condition, string stackTrace, LogType type)
		{
			// Times are recorded in UTC, and the stack trace is kept only for exceptions.
			writer.Write(new LogItem() { time = DateTime.UtcNow, condition = condition, stackTrace = (type == LogType.Exception) ? stackTrace : string.Empty, type = type });
		}

		public static void LogFormat(string format, params object[] fmtObjects)
		{
			Instance.HandleLog(string.Format(format, fmtObjects), string.Empty, LogType.Log);
		}

		public string FullLog
		{
			get
			{
				try
				{
					using (StreamReader sr = new StreamReader(new FileStream(mCurrentLogFilePath, FileMode.Open, FileAccess.Read)))
					{
						return sr.ReadToEnd();
					}
				}
				catch (IOException ioe)
				{
					// Read failures are reported through Unity's log, which this class also
					// captures, and an empty string is returned.
					UnityEngine.Debug.LogError(ioe);
					return string.Empty;
				}
			}
		}

		public static InternalLogging Instance { get { return gLogging; } }
	}
}
