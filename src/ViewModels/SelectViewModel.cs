/*
 * Select page model. When the application is not installed it offers the install folder, the plugins
 * of a plugin installer and Install; when installed, Update (only for a newer version), Repair and
 * Uninstall, which first sends the feedback the user typed. Values are read on each visit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Installer.DataModels;
using Installer.Enums;
using Installer.Helpers;
using Installer.Interfaces;
using Installer.Models;

namespace Installer.ViewModels
{
    public class SelectViewModel : BaseViewModel, INavigateAware
    {
        private string _installFolderPath;

        /// <summary>
        /// Installed means the model reports an installed version.
        /// </summary>
        public bool IsInstalled => _model.InstalledVersion != null;

        public bool IsNotInstalled => !IsInstalled;

        /// <summary>
        /// For example, 2.1 to install over 2.0 shows Update, while an equal or older version hides
        /// it.
        /// </summary>
        public bool IsUpdateVisible => IsInstalled && _model.VersionToInstall > _model.InstalledVersion;

        public bool IsPluginsVisible => IsNotInstalled && ApplicationHelper.Data.Settings.IsPlugin;

        public List<IPlugin> Plugins { get; private set; }

        public string Feedback { get; set; }

        public string InstallFolderPath
        {
            get => _installFolderPath;
            // Each change goes to the model immediately, so the install uses the latest typed
            // path.
            set
            {
                _installFolderPath = value;
                _model.SetInstallFolderPath(value);
                OnPropertyChanged(nameof(InstallFolderPath));
            }
        }

        public ICommand InstallCommand { get; private set; }
        public ICommand UpdateCommand { get; private set; }
        public ICommand RepairCommand { get; private set; }
        public ICommand UninstallCommand { get; private set; }

        public SelectViewModel(InstallerModel model) : base(model)
        {
            // The version to install can become known after the page is shown, so Update
            // visibility is re-evaluated then.
            _model.VersionToInstallDetermined += () => OnPropertyChanged(nameof(IsUpdateVisible));

            InstallCommand = new RelayCommand(async () => await _model.ExecuteInstallAction(InstallActionEnum.Install));
            UpdateCommand = new RelayCommand(async () => await _model.ExecuteInstallAction(InstallActionEnum.Update));
            RepairCommand = new RelayCommand(async () => await _model.ExecuteInstallAction(InstallActionEnum.Repair));
            UninstallCommand = new RelayCommand(async () => await UninstallCommandExecute());
        }

        private async Task UninstallCommandExecute()
        {
            // Empty or whitespace-only feedback sends nothing. Otherwise the send is awaited
            // before the uninstall starts.
            if (!string.IsNullOrWhiteSpace(Feedback))
            {
                await _model.SendUninstallFeedbackAsync(new UninstallFeedbackDataModel
                {
                    ApplicationName = ApplicationHelper.Data.Custom.ApplicationName,
                    Version = _model.InstalledVersion?.ToString(),
                    Feedback = Feedback,
                });
            }

            await _model.ExecuteInstallAction(InstallActionEnum.Uninstall);
        }

        public void OnNavigateTo()
        {
            // The backing field is written directly so the model's own value is not pushed back
            // into SetInstallFolderPath.
            _installFolderPath = _model.GetInstallFolderPath();
            Plugins = _model.GetPlugins().ToList();

            // An empty property name tells WPF bindings that every property changed, so all
            // computed flags refresh at once.
            OnPropertyChanged(string.Empty);
        }
    }
}
