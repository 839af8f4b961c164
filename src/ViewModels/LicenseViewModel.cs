/*
 * License page model: on navigation it loads the license text and announces it to bindings.
 * Accepting fires a license-accepted analytics event in the background, then starts the
 * installation through the model.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Installer.Enums;
using Installer.Helpers;
using Installer.Interfaces;
using Installer.Models;
using Installer.Properties;

namespace Installer.ViewModels
{
    public class LicenseViewModel : BaseViewModel, INavigateAware
    {
        public string LicenseText { get; private set; }
        public bool IsNDA => ApplicationHelper.Data.Settings.IsBetaTest;
        public ICommand AcceptCommand { get; private set; }

        public LicenseViewModel(InstallerModel model) : base(model)
        {
            AcceptCommand = new RelayCommand(async() => await AcceptCommandExecute());
        }

        private async Task AcceptCommandExecute()
        {
            // Not awaited, so sending the event runs alongside starting the install instead of
            // delaying it.
            Task.Run(() => AnalyticsHelper.SendEvent(AnalyticsEventsEnum.LicenseAccepted));

            await _model.Start();
        }

        public void OnNavigateTo()
        {
            LicenseText = ResourceHelper.GetLicenseText();
            // LicenseText has a private setter without notification, so the change is announced
            // here.
            OnPropertyChanged(nameof(LicenseText));
        }
    }
}
