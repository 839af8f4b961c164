using System.Windows;
using Installer.Interfaces.Views;
using Installer.ViewModels;
using Installer.Views;
using Unity;

namespace Installer.Helpers
{
    /// <summary>
    /// Shows the installer's own message box window on the UI thread and returns the button pressed.
    /// Empty labels keep the view model's default button texts.
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// A plain notice with an OK button.
        /// </summary>
        public static void Show(string message, string title = null)
        {
            Show(message, title, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string message, string title, MessageBoxButton button, string okLabel = "", string cancelLabel = "", MessageBoxImage image = MessageBoxImage.None)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var viewModel = new CustomMessageBoxViewModel
                {
                    Message = message,
                    Title = title,
                    Buttons = button,
                };

                if (!string.IsNullOrEmpty(okLabel))
                {
                    viewModel.OkButtonLabel = okLabel;
                }

                if (!string.IsNullOrEmpty(cancelLabel))
                {
                    viewModel.CancelButtonLabel = cancelLabel;
                }

                var window = new CustomMessageBox { DataContext = viewModel };
                var mainWindow = IoCContainer.Instance.Resolve<IMainView>() as Window;

                if (mainWindow != null && mainWindow.IsVisible)
                {
                    window.Owner = mainWindow;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                // The view model's commands hide the window, which ends ShowDialog; the title bar's
                // close button closes it instead.
                var isClosed = false;
                window.Closed += (sender, e) => isClosed = true;
                window.ShowDialog();

                if (!isClosed)
                {
                    window.Close();
                }

                return viewModel.Result;
            });
        }
    }
}
