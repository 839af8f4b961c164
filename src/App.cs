/*
 * Starts the WPF application on an STA thread, then runs the base installer's startup step after
 * WPF's own startup.
 */
using System;
using System.Windows;

namespace Installer
{
	public class App : AppInstaller
	{
		[STAThread]
		public static void Main()
		{
			new App().Run();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			OnAppStartup();
		}
	}
}
