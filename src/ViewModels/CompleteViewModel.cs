/*
 * Drives the installer's final page, whose texts are translated on each read and whose flags
 * mirror the model and installer settings. On reaching the page after a successful install it may
 * open a distributor page and resets analytics consent. Pressing Finish with email collection on
 * validates the email, sends the analytics and marketing-consent choices and, with consent, the
 * email, before trying to launch the installed application and shutting the program down. A plugin
 * install for one particular bundle neither launches the application nor labels the button as a
 * launch.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Installer.Enums;
using Installer.Helpers;
using Installer.Interfaces;
using Installer.Localizer;
using Installer.Models;
using Installer.Properties;

namespace Installer.ViewModels
{
    public class CompleteViewModel : BaseViewModel, INavigateAware
    {
        /// <summary>
        /// Placeholders such as &lt;AppName&gt; stay inside the source text, so they are part of
        /// the translation lookup key.
        /// </summary>
        public string SorrySeeYouGo => "Sorry to see you go. Seems like <AppName> isn't the application you were looking for. Check out Evderia.com – perhaps you'll find another photo editor that better meets your needs.".Translate();
        public virtual string SorrySeeYouGoLumAI => "Sorry to see you go. Seems like <AppName> isn't the application you were looking for. Check out Evderia.com – perhaps you'll find another photo editor that better meets your needs.".Translate();
        public string SomethingIsntWork => "Something isn't working at the moment.".Translate();
        public string HasBeenUninstalled => "<AppName> has been uninstalled".Translate();
        /// <summary>
        /// Uses the same plugin-and-bundle test as TryRunInstalledApplicationAsync, which skips
        /// launching in exactly that case, so the label matches what the button does.
        /// </summary>
        public string LaunchAppButton => IsInstallPlugin && ApplicationHelper.Data.Custom.BundleId == BundleIdEnum.LuminarFlex ? "Finish".Translate() : "Launch <AppName>".Translate();

        public string AllowAnalytics => "Allow Evderia Software to collect data for analytic research purposes. All data will be kept anonymous and won't ever be disclosed.".Translate();
        
        public string Link => "https://community.evderia.example/hc/en-us/community/posts/6427200192018-Something-isn-t-working-at-the-moment-Please-try-again-later-If-this-keeps-happening-contact-the-Evderia-support-team-";
        public string HelpText => "Click here for Help".Translate();
        public bool IsError => _model.IsError;
        public bool CanRun => _model.CanRunInstalledApplication();
        public bool IsInstallPlugin => ApplicationHelper.Data.Settings.IsPlugin;
        public bool IsEmail => ApplicationHelper.Data.Settings.IsEmail;
        /// <summary>
        /// The launch button depends only on whether the model reports the app can run, not on
        /// IsError.
        /// </summary>
        public bool IsLaunchVisible => CanRun;

        private bool _isMailValidationEnabled;

        public bool IsMailValidationEnabled
        {
            get => _isMailValidationEnabled;
            set
            {
                _isMailValidationEnabled = value;
                OnPropertyChanged(nameof(IsMailValidationEnabled));
            }
        }

        private string _email;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        bool _isAnalyticsAllowed;

        private Visibility _isAnalyticsAllowedVisibility;
        public Visibility IsAnalyticsAllowedVisibility {
            get => _isAnalyticsAllowedVisibility;
            set {
                if (_isAnalyticsAllowedVisibility != value) {
                    _isAnalyticsAllowedVisibility = value;
                    OnPropertyChanged(nameof(IsAnalyticsAllowedVisibility));
                }
            }
        }

        /// <summary>
        /// Each real change is pushed to the model at once, while the analytics event itself is
        /// only sent on Finish; the equality check keeps repeated writes from reaching the model.
        /// </summary>
        public bool IsAnalyticsAllowed {
            get => _isAnalyticsAllowed;
            set {
                if (_isAnalyticsAllowed != value) {
                    _isAnalyticsAllowed = value;
                    _model.SetAnalyticsAllowed(_isAnalyticsAllowed);
                    OnPropertyChanged(nameof(IsAnalyticsAllowed));
                }
            }
        }

        /// <summary>
        /// Marketing consent starts ticked; its value decides both which consent event is sent and
        /// whether the email is sent.
        /// </summary>
        private bool _isAgreementChecked = true;
        public bool IsAgreementChecked
        {
            get => _isAgreementChecked;
            set
            {
                if (_isAgreementChecked != value)
                {
                    _isAgreementChecked = value;
                    OnPropertyChanged(nameof(IsAgreementChecked));
                }
            }
        }

        public System.Windows.Input.ICommand FinishCommand { get; private set; }
        public System.Windows.Input.ICommand RunHyperlinkCommand { get; private set; }
        public System.Windows.Input.ICommand TryAgainCommand { get; private set; }

		public CompleteViewModel(InstallerModel model) : base(model)
		{
			FinishCommand = new RelayCommand(FinishCommandExecute);
			RunHyperlinkCommand = new RelayCommand(RunHyperlinkCommandExecute);
			TryAgainCommand = new RelayCommand(TryAgainCommandExecute);
		}

        /// <summary>
        /// Maps the consent checkbox to one of two analytics events.
        /// </summary>
        protected void SendAgreementAnalytics(bool isAgreementChecked) {
            AnalyticsHelper.SendEvent(isAgreementChecked ? AnalyticsEventsEnum.EmailMarketingAllowed : AnalyticsEventsEnum.EmailMarketingDisallowed);
        }

        private void TryAgainCommandExecute()
        {
            ProcessHelper.RunAsAdministrator();
        }

        protected virtual async void FinishCommandExecute()
        {
            // Email capture applies only to successful installs with email collection enabled;
            // every other case goes straight to launching.
            if (IsEmail && !IsError && CurrentInstallAction == InstallActionEnum.Install)
            {
                // Validation is switched on at the first Finish press, and OnNavigateTo turns it
                // off again on each visit.
                IsMailValidationEnabled = true;

                // An invalid address returns before any analytics, launch or shutdown, leaving the
                // page open for correction.
                if (!WebHelper.IsEmailValid(Email))
                {
                    return;
                }
                
                _model.SendAnalyticsAllowed(IsAnalyticsAllowed);
                SendAgreementAnalytics(IsAgreementChecked);

                // The consent or refusal event is sent either way, but the address itself only
                // with consent.
                if (IsAgreementChecked)
                {
                    await _model.SendEmailEnteredAnalyticsEvent(Email);
                }
            }

            await TryRunInstalledApplicationAsync();
            // Shutdown follows even when launching was skipped or the install failed.
            Application.Current.Shutdown();
        }
        
        protected async Task TryRunInstalledApplicationAsync()
        {
            // Nothing is launched after a failed install.
            if (!IsError)
            {
                // Click returns focus to the newly opened application, like Photoshop. We avoid that by not running app in case of PS
                if(!IsInstallPlugin || ApplicationHelper.Data.Custom.BundleId != BundleIdEnum.LuminarFlex)
                {
                    await _model.TryRunInstalledApplication();
                }
            }
        }

        private void RunHyperlinkCommandExecute(object parameter)
        {
            string url = parameter as string;

            // Empty or non-string parameters are ignored.
            if (!string.IsNullOrEmpty(url))
            {
                UrlHelper.OpenUrl(url);
            }
        }

        public virtual void OnNavigateTo()
        {
            IsMailValidationEnabled = false;

			// The distributor page opens only after a successful install, and only if its URL
			// passes validation.
			if (!IsError && CurrentInstallAction == InstallActionEnum.Install)
			{
                string url = UrlHelper.Urls.Installer.DistributorUrl;
                
				if (UrlHelper.IsValidUrl(url))
				{
					UrlHelper.OpenUrl(url);
				}

                // Going through the setter means the model is told only when consent was
                // previously on.
                IsAnalyticsAllowed = false;
			}

			// An empty property name tells WPF bindings that every property changed, refreshing
			// the computed texts and flags.
			OnPropertyChanged(string.Empty);
		}

        protected override void OnInstallActionChanged(InstallActionEnum installAction) {
            base.OnInstallActionChanged(installAction);

            // The analytics checkbox is shown only for installs.
            IsAnalyticsAllowedVisibility = installAction == InstallActionEnum.Install ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
