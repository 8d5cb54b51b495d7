/*
 * Windows service wrapper that runs the application's start and stop on a background task while
 * keeping the service control manager from timing out. Both callbacks go through one helper. It
 * asks for time up front, then keeps asking in small increments while the task runs, and gives up
 * after a fixed ceiling. A fault in start or stop is logged and rethrown, so the service manager
 * sees the failure.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using NLog;

namespace TorroVo.WindowsService
{
	internal class TorroVoService : ServiceBase
	{
		static readonly Logger log = LogManager.GetCurrentClassLogger();
		private readonly Application _application;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The ceiling is measured from the start of the task; exceeding it throws TimeoutException
		/// while the background task keeps running.
		/// </summary>
		static TimeSpan s_MaxStartStopTime = TimeSpan.FromMinutes(5);

		public TorroVoService()
		{
			InitializeComponent();
			_application = new Application();
		}

		protected override void OnStart(string[] args)
		{
			log.Info("Service received OnStart()");

			RunTasksAdditionalTimeRequests(_application.Start, args, TimeSpan.FromSeconds(10));
		}

		protected override void OnStop()
		{
			log.Info("Service received OnStop()");
			// Stop takes no arguments, so the action ignores its parameter and null is passed.
			RunTasksAdditionalTimeRequests(dummy => _application.Stop(), null, TimeSpan.FromSeconds(10));
		}

		/// <summary>
		/// Should be used around platform start or stop because it might take time.
		/// </summary>
		private void RunTasksAdditionalTimeRequests(Action<string[]> startStop, string[] args, TimeSpan estimatedTime)
		{
			int extraTolerance = 3000;			// ms
			int extraTimeIncrement = 3000;		// ms


			// Must request additonal time from service manager, else we will time out
			int requestTime = ((int)estimatedTime.TotalMilliseconds) + extraTolerance;
			RequestTime(requestTime);
			log.Info("Service requested initial time of {0} ms", requestTime);

			// Use platform start/stop in background task
			DateTime startedStartStopTime = DateTime.Now;
			Task backgTask = Task.Factory.StartNew(() => startStop(args));

			// Wait until completed in loop, requesting more time as needed. The wait handle, unlike
			// Task.Wait, doesn't throw for a faulted task, so the checks below log it first.
			var completed = ((IAsyncResult)backgTask).AsyncWaitHandle;
			if (!completed.WaitOne(estimatedTime))
			{
				// Each round requests 6000 ms and then waits 3000 ms, so every request covers the
				// next wait with 3000 ms to spare.
				do
				{
					var elapsed = DateTime.Now - startedStartStopTime;
					if (elapsed > s_MaxStartStopTime)
						throw new System.TimeoutException(String.Format("Service start/stop timeout after '{0}'. Aborting...", elapsed));

					requestTime = extraTimeIncrement + extraTolerance;
					RequestTime(requestTime);
					log.Info("Service start/stop not completed yet after '{0}'. Requested additional {1} ms", elapsed, requestTime);

				} while (!completed.WaitOne(extraTimeIncrement));
			}

			if (backgTask.Status == TaskStatus.RanToCompletion)
			{
				log.Info("Service start/stop completed after '{0}'", DateTime.Now - startedStartStopTime);
			}
			else if (backgTask.IsFaulted)
			{
				log.Fatal(backgTask.Exception, "Service start / stop error");
				// Task.Exception is an AggregateException wrapping the original error from start
				// or stop.
				throw backgTask.Exception;
			}
			else
			{
				string s = "Unexpected Service start / stop error";
				log.Fatal(s);
				throw new TaskCanceledException(s);
			}
		}

		/// <summary>
		/// mono-service has no service control manager to ask for time, and throws.
		/// </summary>
		private void RequestTime(int milliseconds)
		{
			try
			{
				RequestAdditionalTime(milliseconds);
			}
			catch (NotImplementedException)
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ServiceName = "TorroVo";
		}
	}
}
