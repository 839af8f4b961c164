/*
 * Lets only one installer process run, using a named mutex created at construction. On startup the
 * model is resolved and the mutex is tested without waiting. The owner registers crash logging and
 * mutex release on exit, then runs the model's Init, while a second instance only logs its command
 * line. Shutdown is requested in both cases once that returns.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Installer.Helpers;
using Installer.Models;
using Unity;

namespace Installer
{
	public class AppInstaller : Application
	{
		private readonly Mutex _mutex;
		
		private InstallerModel _installerModel;

		private const string DefaultMutexName = @"{CF8B410E-7C5B-408E-BF2B-97CB523E8E7A}";

		public AppInstaller()
		{
			string appMutexName = GetAppMutexName();
			_mutex = GetAppMutex(appMutexName);
		}

		protected virtual string GetAppMutexName()
		{
			return DefaultMutexName;
		}

		private Mutex GetAppMutex(string mutexName)
		{
			return new Mutex(true, mutexName);
		}

		protected void OnAppStartup()
		{
			_installerModel = IoCContainer.Instance.Resolve<InstallerModel>();
			TryInitApplication();
		}

		private void TryInitApplication()
		{
			bool mutexOwnership = false;
			try
			{
			    // A zero timeout makes this a non-blocking check rather than a wait.
			    mutexOwnership = _mutex.WaitOne(TimeSpan.Zero, true);
				
			}
			catch (AbandonedMutexException)
			{
				// An abandoned mutex is still acquired by the wait, so this process owns it and
				// proceeds.
				mutexOwnership = true;
			}

			if (mutexOwnership)
			{
				AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
				TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
				Exit += CloseMutexHandler;

				_installerModel.Init();
			}
			else
			{
				LogHelper.Debug("Mutex is busy!" + Environment.NewLine + Environment.CommandLine);
			}

			Shutdown();
		}

		private void CloseMutexHandler(object sender, EventArgs e)
		{
			ReleaseMutex();
		}

		[HandleProcessCorruptedStateExceptions]
		private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			LogHelper.Debug("UnobservedTaskException!" + Environment.NewLine + LogHelper.ExceptionMessage(e.Exception));
		}
		
		[HandleProcessCorruptedStateExceptions]
		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			var ex = e.ExceptionObject as Exception;

			// The model can still be null if the crash happens before OnAppStartup has resolved
			// it.
			_installerModel?.OnFatalError(nameof(OnUnhandledException), ex);

			ReleaseMutex();
		}

		public void ReleaseMutex()
		{
			try
			{
				_mutex?.ReleaseMutex();
				_mutex?.Close();
			}
			catch (Exception ex) when (ex is ApplicationException || ex is ObjectDisposedException)
			{
				// Only the owning thread can release the mutex, and only once; else the system frees it at exit.
			}
		}
	}
}
