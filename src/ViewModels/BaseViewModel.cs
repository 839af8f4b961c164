using Installer.Enums;
using Installer.Helpers;
using Installer.Models;

namespace Installer.ViewModels
{
    /// <summary>
    /// Base of the page view models: holds the model and follows the install action it announces.
    /// </summary>
    public abstract class BaseViewModel : ObservableItem
    {
        protected readonly InstallerModel _model;

        public InstallActionEnum CurrentInstallAction { get; private set; }

        protected BaseViewModel(InstallerModel model)
        {
            _model = model;
            _model.InstallActionChanged += OnInstallActionChanged;
        }

        protected virtual void OnInstallActionChanged(InstallActionEnum installAction)
        {
            CurrentInstallAction = installAction;
            OnPropertyChanged(nameof(CurrentInstallAction));
        }
    }
}
