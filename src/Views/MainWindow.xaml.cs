using System;
using System.ComponentModel;
using System.Windows;
using Installer.Interfaces.Views;
using Installer.Localizer;
using Installer.Models;

namespace Installer.Views
{
    /// <summary>
    /// The installer's window: shows the page the model navigates to, starts the model once loaded, and
    /// turns a close into the model's Exit, which asks first and shuts the application down itself.
    /// </summary>
    public partial class MainWindow : Window, IMainView
    {
        private readonly InstallerModel _model;

        public MainWindow(InstallerModel model)
        {
            InitializeComponent();

            _model = model;
            Title = "<AppName> Setup".Translate();

            _model.CurrentViewChanged += view => PageHost.Content = view;
            Loaded += async (sender, e) => await _model.OnLoaded();
            Closing += OnClosing;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // A shutdown closes this window too, ignoring the cancel; by the time the posted call runs the
            // dispatcher's shutdown has started, so Exit is not asked again.
            e.Cancel = true;

            Dispatcher.BeginInvoke(new Action(async () =>
            {
                if (!Dispatcher.HasShutdownStarted)
                {
                    await _model.Exit();
                }
            }));
        }
    }
}
