/*
 * View model for a custom message box window. The OK and Cancel commands record the chosen result
 * and hide the window passed as the command parameter, so the caller can read Result once the
 * dialog is hidden.
 */
using System.Windows;
using System.Windows.Input;
using Installer.Helpers;
using Installer.Localizer;

namespace Installer.ViewModels
{
	public class CustomMessageBoxViewModel : ObservableItem
	{
		public string Message { get; set; }

		public string Title { get; set; }

		public MessageBoxResult Result { get; set; }

		public MessageBoxButton Buttons { get; set; }

		public ICommand OkButtonCommand { get; protected set; }

		public ICommand CancelButtonCommand { get; protected set; }

		/// <summary>
		/// Labels are translated once, at construction, so later culture changes don't reach them
		/// unless reassigned.
		/// </summary>
		public string OkButtonLabel { get; set; } = "Ok".Translate();

		public string CancelButtonLabel { get; set; } = "Cancel".Translate();

		public CustomMessageBoxViewModel()
		{
			Init();
		}

		private void Init()
		{
			OkButtonCommand = new RelayCommand(OkCommandExecute);
			CancelButtonCommand = new RelayCommand(CancelCommandExecute);
		}

		private void CancelCommandExecute(object parameter)
		{
			// Hide rather than Close keeps the window reusable, since a closed WPF window can't be
			// shown again.
			Result = MessageBoxResult.Cancel;

			(parameter as Window).Hide();
		}

		private void OkCommandExecute(object parameter)
		{
			Result = MessageBoxResult.OK;

			(parameter as Window).Hide();
		}
	}
}
