using System.Windows.Input;
using Installer.Helpers;
using Installer.Models;

namespace Installer.ViewModels
{
    /// <summary>
    /// Progress page model: the overall percentage the model reports, and Cancel, which asks before exiting.
    /// </summary>
    public class ProgressViewModel : BaseViewModel
    {
        private int _progress;

        public int Progress
        {
            get => _progress;
            private set
            {
                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public ICommand CancelCommand { get; private set; }

        public ProgressViewModel(InstallerModel model) : base(model)
        {
            _model.ProgressChanged += progress => Progress = progress;
            CancelCommand = new RelayCommand(async () => await _model.Exit());
        }
    }
}
