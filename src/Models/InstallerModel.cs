/*
 * Drives the installer's whole run: relaunching from the temp folder, reading registry and
 * install-info data, and choosing between self-update, install, update, repair and uninstall. The
 * chosen action then runs as a chain of asynchronous steps. A fresh install walks a sequence of
 * external files through download or embedded export, extraction and dependency setup. Update and
 * repair download a diff-based file list instead, and uninstall removes folders, registry data and
 * shortcuts. Each helper reports back through event callbacks that re-enter the sequence. Shared
 * fields (_currentFile, _installAction, _registryData, IsError) carry state between callbacks, and
 * every path ends in NavigateToComplete, directly or through OnFatalError.
 */
using Installer.DataModels;
using Installer.Enums;
using Installer.Helpers;
using Installer.Interfaces;
using Installer.Interfaces.Views;
using Installer.Localizer;
using Installer.Plugins;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using Unity;
using MessageBox = Installer.Helpers.MessageBox;

namespace Installer.Models
{
    /// <summary>
    /// Holds one run's mutable state. Init must run before Start because InitRegistryData fills
    /// _registryData, which most later steps dereference. Start or ExecuteInstallAction must run
    /// before the file pipeline because they set _appInstallInfo, _installerInfo and
    /// _installAction.
    /// </summary>
    public class InstallerModel
    {
        #region private fields

        /// <summary>
        /// Loaded by InitInstallInfo from a local AppInstallInfo.xml or from a URL. It stays null
        /// until Start runs, and InitRequiredSize refuses to continue without it unless in repair
        /// mode.
        /// </summary>
        private IAppInstallInfo _appInstallInfo;
        /// <summary>
        /// May be left null in embedded mode when InstallerInfo.xml is missing or invalid, because
        /// InitInstallInfo only throws for non-embedded installers. IsUpdateInstallerNecessary
        /// checks it for null.
        /// </summary>
        private IVersionedDataUrl _installerInfo;
        private RegistryDataModel _registryData;
        private IPluginService _pluginService;
        /// <summary>
        /// The view last resolved by Navigate. Several decisions compare its type, for example
        /// OnLoaded, HandleWebError and Exit.
        /// </summary>
        private IView _currentView;
        /// <summary>
        /// Set by ExecuteInstallAction before any pipeline step runs. IsRepair, IsUpdatePlugins and
        /// the analytics events all read it afterwards.
        /// </summary>
        private InstallActionEnum _installAction;
        /// <summary>
        /// The file currently moving through ProcessCurrentFile. It is replaced by InitFile or
        /// InitNextFile, and its IsDownloaded, IsExtracted and FilesToInstall flags record how far
        /// it has progressed.
        /// </summary>
        private ExternalFileInfo _currentFile;
        /// <summary>
        /// The helper fields keep the most recent instance so that completion callbacks and
        /// CancelProgress can reach the object that is currently running.
        /// </summary>
        private DownloadHelper _downloader;
        private UpdateFilesDownloaderModel _updateFilesDownloaderModel;
        private ZipHelper _extractor;
        private DependencyHelper _dependencyInstaller;
        private DiffUpdaterModel _diffUpdaterModel;
        /// <summary>
        /// Starts empty so InitRequiredSizeForUpdate yields 0 if no diff list was ever built.
        /// </summary>
        private List<DownloadFileConfig> _updateFilesToDownload = new List<DownloadFileConfig>();

        private bool _isDataDownloaded;
        /// <summary>
        /// Sticky: once any dependency installer reports a forced reboot, it stays true.
        /// NavigateToComplete then asks for a restart if no error occurred.
        /// </summary>
        private bool _isRebootForced;

        #endregion private fields

        #region public events

        public event Action<InstallActionEnum> InstallActionChanged;

        public event Action<FrameworkElement> CurrentViewChanged;

        public event Action InstalationSuccess;

        public event Action VersionToInstallDetermined;

        /// <summary>
        /// A public delegate field rather than an event, so any holder of the model can assign or
        /// invoke it directly. Values come from ProgressHelper and combine the step and the
        /// percentage.
        /// </summary>
        public Action<int> ProgressChanged;

        #endregion public events

        #region private properties

        /// <summary>
        /// True when the installer was started in repair mode or when the current action is Repair.
        /// This lets an Update or Install action launched from a /repair start still count as
        /// repair.
        /// </summary>
        private bool IsRepair => ApplicationHelper.Startup.IsRepair || _installAction == InstallActionEnum.Repair;

        #endregion private properties

        #region public properties

        public bool IsError { get; private set; }

        /// <summary>
        /// Null means no installation was found. DefaultLegacyAppVersion marks a legacy-only
        /// install, and any other value comes from the registry.
        /// </summary>
        public Version InstalledVersion { get; private set; } = null;

        public Version VersionToInstall { get; private set; } = null;

        /// <summary>
        /// -1 marks "not computed". InitRequiredSize recomputes while the value is not positive,
        /// and CheckFreeSpace fails when it is not positive.
        /// </summary>
        public long RequiredSize { get; private set; } = -1;

        /// <summary>
        /// Returns a new Version instance on each read. It serves as a placeholder InstalledVersion
        /// when only the legacy product is registered.
        /// </summary>
        public Version DefaultLegacyAppVersion => new Version("0.0.0.1");

        #endregion public properties

        /// <summary>
        /// Creates the plugin service lazily, and only when plugins are enabled in settings or the
        /// action is Update. Otherwise the service stays null and an empty list is returned.
        /// </summary>
        public IEnumerable<IPlugin> GetPlugins()
        {
            ReinitPluginSevice();

            return _pluginService?.GetPluginCollection() ?? new List<IPlugin>();
        }

        public string GetInstallFolderPath()
        {
            return _registryData.InstallFolderPath;
        }

        public void SetInstallFolderPath(string path)
        {
            _registryData.InstallFolderPath = path;
        }

        public bool GetAnalyticsAllowed()
        {
            return !ApplicationHelper.InstallConfig.AnalyticsDisabled;
        }

        public async Task SendUninstallFeedbackAsync(UninstallFeedbackDataModel uninstallFeedbackModel)
        {
            await EvderiaApiHelper.SubmitUninstallFeedbackAsync(uninstallFeedbackModel);
        }

        /// <summary>
        /// Writes only when the stored flag disagrees with the request. For example,
        /// AnalyticsDisabled=true with analyticsAllowed=true matches the condition, so the flag
        /// becomes false, the server-notified flag is reset and the config is saved. Repeating the
        /// same request does nothing.
        /// </summary>
        public void SetAnalyticsAllowed(bool analyticsAllowed)
        {
            if (ApplicationHelper.InstallConfig.AnalyticsDisabled == analyticsAllowed)
            {
                ApplicationHelper.InstallConfig.AnalyticsDisabled = !analyticsAllowed;
                ApplicationHelper.InstallConfig.ServerAnalyticsSettingsNotified = false;
                ApplicationHelper.InstallConfig.Save();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and blocks there on Result. The boolean the send returns is
        /// stored as ServerAnalyticsSettingsNotified, so a failed send leaves the flag false.
        /// </summary>
        public void SendAnalyticsAllowed(bool analyticsAllowed)
        {
            Task.Run(() =>
            {
                var analyticsEvent = analyticsAllowed ? AnalyticsEventsEnum.AnalyticsOn : AnalyticsEventsEnum.AnalyticsOff;
                var res = AnalyticsHelper.SendEvent(analyticsEvent).Result;
                ApplicationHelper.InstallConfig.ServerAnalyticsSettingsNotified = res;
                ApplicationHelper.InstallConfig.Save();
            });
        }

        /// <summary>
        /// Sums the sizes of the diff-update files. The installer entry added by
        /// InitUpdateFilesToDownload has Size 0, so a list holding only that entry gives 0, which
        /// BeginUpdateAsync treats as nothing to update.
        /// </summary>
        private void InitRequiredSizeForUpdate()
        {
            var size = 0L;

            foreach (var file in _updateFilesToDownload)
            {
                size += file.Size;
            }

            RequiredSize = size;
        }

        /// <summary>
        /// Caches its result: once RequiredSize is positive, later calls return true at once. A
        /// false return means a size could not be read; in the non-embedded path,
        /// TryGetExternalFileLength has already reported the error.
        /// </summary>
        public bool InitRequiredSize()
        {
            if (RequiredSize > 0)
            {
                return true;
            }

            long redistributablesLength;
            long dataLength;

            if (ApplicationHelper.Data.IsEmbeddedInstaller)
            {
                if (!ResourceHelper.TryGetEmbeddedResourceLength(ResourceHelper.RedistributablesZipResourceName, out redistributablesLength))
                {
                    return false;
                }

                if (!ResourceHelper.TryGetEmbeddedResourceLength(ResourceHelper.DataZipResourceName, out dataLength))
                {
                    return false;
                }
            }
            else
            {
                // Without install info the source URLs cannot be built. Repair is exempt because
                // ExternalFileInfo.GetSourceUrl receives the uninstaller folder and the repair
                // flag.
                if (_appInstallInfo == null && !IsRepair)
                {
                    return false;
                }

                // The argument is false whenever the run is an update, whether from the /update
                // start flag or from the current action.
                UrlHelper.Init(!ApplicationHelper.Startup.IsUpdate && !(_installAction == InstallActionEnum.Update));

                if (!TryGetExternalFileLength(ExternalFilesEnum.Redistributables, out redistributablesLength))
                {
                    return false;
                }

                if (!TryGetExternalFileLength(ExternalFilesEnum.Data, out dataLength))
                {
                    return false;
                }
            }

            // The estimate is three times each compressed length. For example, a 100 MB
            // redistributables zip and a 200 MB data zip give 300 + 600 = 900 MB. CheckFreeSpace
            // then demands more than that on both the temp drive and the install drive.
            var sizeRedistributables = (long)(redistributablesLength * 3.0);
            var sizeData = (long)(dataLength * 3.0);

            RequiredSize = sizeRedistributables + sizeData;

            return true;
        }

        /// <summary>
        /// Always returns false on failure. In repair mode OnRepairError relaunches the process
        /// with /update. Otherwise a dialog and fatal error follow only when IsInstallInfoNecessary
        /// holds, so modify, repair and uninstall runs with an installed version fail silently
        /// here.
        /// </summary>
        private bool TryGetExternalFileLength(ExternalFilesEnum externalFile, out long length)
        {
            var url = ExternalFileInfo.GetSourceUrl(externalFile, _appInstallInfo, _installerInfo, ApplicationHelper.Data.UninstallerFolderPath, IsRepair);

            if (!WebHelper.TryGetContentLengthFromUrl(url, out length, out var ex))
            {
                var errorString = $"Error while getting size [{url}]";

                if (!OnRepairError(errorString, ex))
                {
                    if (IsInstallInfoNecessary())
                    {
                        HandleWebError(errorString, ex);
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Every pipeline step builds a fresh helper and wires its events to this model's handlers.
        /// The handlers then re-enter ProcessCurrentFile, which is how the sequence advances.
        /// </summary>
        private DownloadHelper GetDownloader(string url, string filePath)
        {
            DownloadHelper downloader = new DownloadHelper(url, filePath);

            downloader.ProgressChanged += OnDownloadProgressChanged;
            downloader.DownloadCompleted += OnDownloadCompleted;
            downloader.DownloadError += OnDownloadError;

            return downloader;
        }

        private UpdateFilesDownloaderModel GetUpdateFilesDownloaderModel()
        {
            var updateFileDownloader = new UpdateFilesDownloaderModel(_updateFilesToDownload);

            updateFileDownloader.DownloadingFilesCompleted += OnUpdateFilesDownloadCompleted;
            updateFileDownloader.DownloadingFilesProgressChanged += OnUpdateFilesDownloadProgressChanged;
            updateFileDownloader.DownloadingFilesError += OnDownloadUpdateFilesError;

            return updateFileDownloader;
        }

        private ZipHelper GetExtractor(string zipFile, string folderPath)
        {
            ZipHelper extractor = new ZipHelper(zipFile, folderPath);

            extractor.ProgressChanged += OnExtractProgressChanged;
            extractor.ExtractCompleted += OnExtractCompleted;
            extractor.ExtractError += OnExtractError;

            return extractor;
        }

        private DependencyHelper GetDependencyInstaller(string path, bool isRedist)
        {
            DependencyHelper dependencyInstaller = new DependencyHelper(path, isRedist);

            dependencyInstaller.InstallCompleted += OnDependencyInstallCompleted;
            dependencyInstaller.InstallError += OnDependencyInstallError;

            return dependencyInstaller;
        }

        /// <summary>
        /// If the process is not running from the temp folder, it starts a copy from there and
        /// returns without showing its own window. Repair and uninstall runs copy under the fixed
        /// name Installer.exe, and others use the application-specific installer name. A failed
        /// copy marks a fatal error and still shows the window so the user sees the complete view.
        /// </summary>
        public void Init()
        {
            LogHelper.Debug(Environment.CommandLine + Environment.NewLine + ApplicationHelper.Data.InstallerVersion?.ToString());

            if (!ProcessHelper.IsRunFromTemp(ApplicationHelper.Data.TempFolderPath))
            {
                var exeName = (ApplicationHelper.Startup.IsRepair || ApplicationHelper.Startup.IsUninstall) ? "Installer.exe" : $"{ApplicationHelper.Data.Custom.ApplicationName}_Installer.exe";

                if (!ProcessHelper.RunCopyFromTemp(ApplicationHelper.Data.TempFolderPath, exeName))
                {
                    OnFatalError("Can not RunCopyFromTemp");
                    ShowWindow();
                }

                return;
            }

            // Must run before navigation, because NavigateToFirstView chooses the first view from
            // InstalledVersion.
            InitRegistryData();

            SendStartupAnalyticsEvent();
            NavigateToFirstView();

            // ShowDialog is modal, so Init does not return until the main window closes.
            ShowWindow();
        }

        /// <summary>
        /// When the license view is current, or a fatal error has already happened, Start is not
        /// called from here.
        /// </summary>
        public async Task OnLoaded()
        {
            if (!(_currentView is ILicenseView) && !IsError)
            {
                await Start();
            }
        }

        /// <summary>
        /// Loading install info may fail. The failure ends the run only when IsInstallInfoNecessary
        /// says a fresh install or update cannot proceed without it. Otherwise the exception is
        /// swallowed and the chosen action continues with whatever was loaded.
        /// </summary>
        public async Task Start()
        {
            try
            {
                InitInstallInfo();
            }
            catch (Exception ex)
            {
                if (IsInstallInfoNecessary())
                {
                    HandleWebError(ex.Message, ex);

                    return;
                }
            }

            Navigate<IProgressView>();

            // A newer installer takes precedence over every start mode. UpdateInstaller downloads
            // it and relaunches, so none of the other branches run in this process.
            if (IsUpdateInstallerNecessary())
            {
                UpdateInstaller();
            }
            else if (ApplicationHelper.Startup.IsUpdate)
            {
                await ExecuteInstallAction(InstallActionEnum.Update);
            }
            else if (ApplicationHelper.Startup.IsRepair)
            {
                await Repair();
            }
            else if (ApplicationHelper.Startup.IsUninstall)
            {
                await ExecuteInstallAction(InstallActionEnum.Uninstall);
            }
            else
            {
                // A plain start with no mode flag stops at the select view. The action is then
                // expected to come back through ExecuteInstallAction.
                Navigate<ISelectView>();
            }
        }

        protected virtual async Task Repair()
        {
            await ExecuteInstallAction(InstallActionEnum.Repair);
        }

        /// <summary>
        /// True for a plain first-time run, meaning no installed version and none of the modify,
        /// repair or uninstall flags, and always true for update runs.
        /// </summary>
        private bool IsInstallInfoNecessary()
        {
            return (InstalledVersion == null && !ApplicationHelper.Startup.IsModify && !ApplicationHelper.Startup.IsRepair && !ApplicationHelper.Startup.IsUninstall) || ApplicationHelper.Startup.IsUpdate;
        }

        /// <summary>
        /// A WebException gets a dialog: a protocol error shows the server message and any other
        /// status shows the connectivity message. Other exception types skip the dialog. The fatal
        /// error is skipped while the license view is current, so the user can stay on that page.
        /// </summary>
        private void HandleWebError(string errorString, Exception ex)
        {
            if (ex is WebException webEx)
            {
                var message = (webEx.Status == WebExceptionStatus.ProtocolError) ? TranslatorExtension.Translate("Failed connect to server. Try again later.") : TranslatorExtension.Translate("Please check your internet connection and try again.");
                var title = TranslatorExtension.Translate("We're having trouble connecting.");

                MessageBox.Show(message, title, MessageBoxButton.OK, "", "", MessageBoxImage.None);
            }

            if (!(_currentView is ILicenseView))
            {
                OnFatalError(errorString, ex);
            }
        }

        private void InitRegistryData()
        {
            _registryData = RegistryHelper.GetRegistryDataModel(ApplicationHelper.Data.Custom);

            InstalledVersion = _registryData.IsInstalled
              ? _registryData.InstalledVersion
              : (_registryData.Legacy.IsInstalled ? DefaultLegacyAppVersion : null);
        }

        /// <summary>
        /// Does nothing if the current view already has type T, so repeated navigation to the same
        /// page does not resolve a new view. Resolution and the view-changed event run on the UI
        /// dispatcher, because callers include background-thread callbacks.
        /// </summary>
        public void Navigate<T>() where T : IView
        {
            if (_currentView is T)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                _currentView = IoCContainer.Instance.Resolve<T>();

                (((FrameworkElement)_currentView).DataContext as INavigateAware)?.OnNavigateTo();
                CurrentViewChanged?.Invoke((FrameworkElement)_currentView);
            });
        }

        private void ReinitPluginSevice()
        {
            if (IsUpdatePlugins())
            {
                _pluginService = _pluginService ?? new PluginService(ApplicationHelper.Data.Custom.ManufacturerName, ApplicationHelper.Data.Custom.ApplicationName, ApplicationHelper.Data.Custom.Plugins);
            }
        }

        private void ShowWindow()
        {
            IoCContainer.Instance.Resolve<IMainView>().ShowDialog();
        }

        private void NavigateToFirstView()
        {
            // The license view is shown only for first installs that are not a relaunch after a
            // self-update. Every other run goes straight to progress.
            if (InstalledVersion == null && !ApplicationHelper.Startup.IsSelfUpdated)
            {
                Navigate<ILicenseView>();
            }
            else
            {
                Navigate<IProgressView>();
            }
        }

        /// <summary>
        /// The embedded installer exports its text resources into the temp folder and reads
        /// AppInstallInfo.xml from there. Other installers look in the per-user application-data
        /// Setup folder. If the local file is missing or invalid, the remote or local-URL variant
        /// is fetched. An invalid or null result throws, which Start catches.
        /// </summary>
        private void InitInstallInfo()
        {
            var installInfoPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationHelper.Data.Custom.ApplicationName, "Setup");

            var folder = ApplicationHelper.Data.IsEmbeddedInstaller ? ApplicationHelper.Data.TempFolderPath : installInfoPath;

            var filePath = Path.Combine(folder, "AppInstallInfo.xml");

            if (ApplicationHelper.Data.IsEmbeddedInstaller)
            {
                ResourceHelper.ExportEmbeddedTextResources(folder);
            }

            _appInstallInfo = WebHelper.GetXmlData<AppInstallInfo>(filePath);

            if (_appInstallInfo == null || !_appInstallInfo.IsValid())
            {
                string url = ApplicationHelper.Startup.IsLocalUrls ? UrlHelper.Urls.Installer.AppInstallInfoLocal : UrlHelper.Urls.Installer.AppInstallInfo;

                _appInstallInfo = WebHelper.GetXmlData<AppInstallInfo>(url);
            }

            if (_appInstallInfo == null || !_appInstallInfo.IsValid())
            {
                var errorReason = _appInstallInfo == null ? "AppInstallInfo is null! " : "AppInstallInfo is not valid! ";

                throw new Exception(errorReason);
            }

            // For embedded installers the URLs are rewritten to point inside the export folder, so
            // later downloads read local files.
            if (ApplicationHelper.Data.IsEmbeddedInstaller)
            {
                ((AppInstallInfo)_appInstallInfo).AppendFolderPathToAllUrls(folder);
            }

            var installerInfoUrl = ApplicationHelper.Data.IsEmbeddedInstaller ? Path.Combine(folder, "InstallerInfo.xml") : _appInstallInfo.InstallerInfoUrl;

            _installerInfo = WebHelper.GetXmlData<InstallerInfo>(installerInfoUrl);

            if (_installerInfo == null || !_installerInfo.IsValid())
            {
                var errorReason = _installerInfo == null ? "InstallerInfo is null! " : "InstallerInfo is not valid! ";

                LogHelper.Error(errorReason);

                // Embedded installers carry their payload inside themselves, so a bad
                // InstallerInfo is only logged there. Other installers throw because they need it
                // to self-update.
                if (!ApplicationHelper.Data.IsEmbeddedInstaller)
                {
                    throw new Exception(errorReason);
                }
            }

            if (ApplicationHelper.Data.IsEmbeddedInstaller)
            {
                ((InstallerInfo)_installerInfo)?.AppendFolderPathToAllUrls(folder);
            }

            // Listeners of VersionToInstallDetermined can read VersionToInstall as soon as the
            // event fires.
            VersionToInstall = _appInstallInfo.GetVersion();

            VersionToInstallDetermined?.Invoke();
        }

        private void UpdateInstaller()
        {
            InitFile(ExternalFilesEnum.Installer);
            ProcessCurrentFile();
        }

        /// <summary>
        /// Self-update happens only for non-embedded plain or update runs that have not already
        /// self-updated. The app must be missing or older than VersionToInstall, and the server
        /// installer version must be newer than the running one. For example, installed 1.2,
        /// to-install 1.3, running installer 2.0 and server installer 2.1 give true; with a 2.1
        /// running installer the result is false.
        /// </summary>
        private bool IsUpdateInstallerNecessary()
        {
            var needsToUpdate = InstalledVersion == null || (VersionToInstall > InstalledVersion);

            return !ApplicationHelper.Data.IsEmbeddedInstaller
              && !ApplicationHelper.Startup.IsSelfUpdated
              && !ApplicationHelper.Startup.IsRepair
              && !ApplicationHelper.Startup.IsUninstall
              && needsToUpdate
              && _installerInfo != null
              && !(ApplicationHelper.Data.InstallerVersion >= _installerInfo.GetVersion());
        }

        /// <summary>
        /// Order matters. The running-app check may abort, remaining processes are ended, and
        /// _installAction is set before UrlHelper.Init and navigation, because both IsRepair and
        /// the URL choice read it. BeginUpdateAsync and Uninstall are started without being
        /// awaited, so this method returns once they reach their first await.
        /// </summary>
        public async Task ExecuteInstallAction(InstallActionEnum installAction)
        {
            if (await IsAppRunning())
            {
                return;
            }

            ProcessHelper.TryFinishProcessByAppName(ApplicationHelper.Data.Custom.ApplicationName);

            SendCidInfo();
            LogHelper.Info($"Launch key: {installAction}");
            SendStartInstallAnalyticsEvent(installAction);

            _installAction = installAction;

            InstallActionChanged?.Invoke(_installAction);

            UrlHelper.Init(!ApplicationHelper.Startup.IsUpdate && !(_installAction == InstallActionEnum.Update));
            Navigate<IProgressView>();

            switch (_installAction)
            {
                case InstallActionEnum.Update:
                case InstallActionEnum.Repair:
                    BeginUpdateAsync();
                    break;
                case InstallActionEnum.Install:
                    BeginInstall();
                    break;
                case InstallActionEnum.Uninstall:
                    // An uninstaller from another installer version takes over when present: it is
                    // launched with /uninstall and this run stops.
                    if (TryRunUninstaler("/uninstall"))
                    {
                        return;
                    }
                    Uninstall();
                    break;
            }
        }

        /// <summary>
        /// In a normal run a still-running app just shows a warning and returns true. In update
        /// mode it polls once a second for up to three rounds of ten seconds and warns after each
        /// round the app is still up. A final check then ends the run with a fatal error. After the
        /// app closes, each remaining round still costs one one-second poll.
        /// </summary>
        private async Task<bool> IsAppRunning()
        {
            string appName = ProcessHelper.GetRunnedAppName(ApplicationHelper.Data.Custom);
            bool isRunning = !string.IsNullOrEmpty(appName);

            if (!isRunning)
            {
                return false;
            }

            if (!ApplicationHelper.Startup.IsUpdate)
            {
                MessageBox.Show(string.Format(TranslatorExtension.Translate("Please close {0}"), appName), TranslatorExtension.Translate("Warning!"), MessageBoxButton.OK, "", "", MessageBoxImage.None);

                return true;
            }

            const int MaxMsgCount = 3;
            const int MaxSecCount = 10;

            for (var msgCounter = 0; msgCounter < MaxMsgCount; msgCounter++)
            {
                for (var secCounter = 0; secCounter < MaxSecCount; secCounter++)
                {
                    await Task.Delay(1000);
                    appName = ProcessHelper.GetRunnedAppName(ApplicationHelper.Data.Custom);
                    isRunning = !string.IsNullOrEmpty(appName);

                    if (!isRunning)
                    {
                        break;
                    }
                }

                if (isRunning)
                {
                    MessageBox.Show(string.Format(TranslatorExtension.Translate("Please close {0}"), appName), TranslatorExtension.Translate("Warning!"), MessageBoxButton.OK, "", "", MessageBoxImage.None);
                }
            }

            appName = ProcessHelper.GetRunnedAppName(ApplicationHelper.Data.Custom);
            isRunning = !string.IsNullOrEmpty(appName);

            if (isRunning)
            {
                OnFatalError("Application is running.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Downloads the diff configuration, builds the DiffUpdaterModel and takes the files it
        /// reports as needed. The new installer is appended so it can be copied into the
        /// uninstaller folder afterwards. On any exception it reports, asks on the UI thread
        /// whether to try again, and calls itself to retry.
        /// </summary>
        private void InitUpdateFilesToDownload()
        {
            try
            {
                var diffUpdateConfigData = WebHelper.GetStringData(_appInstallInfo.DiffUpdateConfigUrl);

                _diffUpdaterModel = GetDiffUpdaterModel(diffUpdateConfigData);

                _updateFilesToDownload = _diffUpdaterModel.GetFilesToDownload(_appInstallInfo.DiffUpdateFilesUrl);

                _updateFilesToDownload.Add(
                  new DownloadFileConfig
                  {
                      DestinationPath = Path.Combine(ApplicationHelper.Data.UpdateFilesFolderPath, "Installer.exe"),
                      Url = _installerInfo.GetDataUrl(false),
                      Size = 0,
                  });
            }
            catch (Exception ex)
            {
                var logMessage = $"Error while updating files list. {ex.Message}";

                SendFatalErrorAnalyticsEvent(logMessage);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessHelper.AskTryAgainConfirmation();
                });

                InitUpdateFilesToDownload();
            }
        }

        /// <summary>
        /// The progress handler is attached before Init, so progress reported during Init reaches
        /// the config-generation stage of the progress bar.
        /// </summary>
        private DiffUpdaterModel GetDiffUpdaterModel(string jsonData)
        {
            var updaterModel = new DiffUpdaterModel(
              _registryData.InstallFolderPath,
              jsonData,
              ApplicationHelper.Data.UpdateFilesFolderPath);

            updaterModel.ConfigsGenerationProgressChanged += OnCreateConfigsProgressChanged;
            updaterModel.Init();

            return updaterModel;
        }

        /// <summary>
        /// Nothing further happens here when InitRequiredSize returns false, because that path has
        /// already reported any error. When space is short, the analytics event is fired without
        /// waiting, the dialog is shown and the run ends as fatal.
        /// </summary>
        private void BeginInstall()
        {
            if (InitRequiredSize())
            {
                if (CheckFreeSpace())
                {
                    // The sequence is seeded with None. GetNextFileId supplies the first real
                    // file, and ProcessCurrentFile finishes the install when it reaches a file
                    // whose Id is None.
                    InitNextFile(ExternalFilesEnum.None);
                    ProcessCurrentFile();
                }
                else
                {
                    AnalyticsHelper.SendEvent(AnalyticsEventsEnum.InstallErrorAlert).ConfigureAwait(false);

                    var message = TranslatorExtension.Translate("There isn't enough storage space available to install <AppName>.");
                    var title = TranslatorExtension.Translate("We're having trouble installing <AppName>.");

                    MessageBox.Show(message, title, MessageBoxButton.OK, "", "", MessageBoxImage.None);
                    OnFatalError("Not enough disk space.");
                }
            }
        }

        /// <summary>
        /// Diff building and size summing run off the UI thread. A total of 0 bytes means no file
        /// has a nonzero size to fetch, so the run goes straight to the complete view without
        /// downloading or calling EndInstall.
        /// </summary>
        private async Task BeginUpdateAsync()
        {
            await Task.Run(() =>
            {
                InitUpdateFilesToDownload();
            });

            await Task.Run(() => InitRequiredSizeForUpdate());

            if (RequiredSize == 0)
            {
                NavigateToComplete();
                return;
            }

            if (CheckFreeSpace())
            {
                Update();
            }
            else
            {
                AnalyticsHelper.SendEvent(AnalyticsEventsEnum.InstallErrorAlert).ConfigureAwait(false);

                var message = TranslatorExtension.Translate("There isn't enough storage space available to install <AppName>.");
                var title = TranslatorExtension.Translate("We're having trouble installing <AppName>.");

                MessageBox.Show(message, title, MessageBoxButton.OK, "", "", MessageBoxImage.None);
                OnFatalError("Not enough disk space.");
            }
        }

        /// <summary>
        /// DownloadAsync is not awaited. Completion, progress and errors return through the
        /// handlers wired in GetUpdateFilesDownloaderModel.
        /// </summary>
        private void Update()
        {
            _updateFilesDownloaderModel = GetUpdateFilesDownloaderModel();
            _updateFilesDownloaderModel.DownloadAsync();
        }

        private void InitNextFile(ExternalFilesEnum currentFileId)
        {
            var fileId = ExternalFileInfo.GetNextFileId(currentFileId);
            InitFile(fileId);
        }

        private void InitFile(ExternalFilesEnum fileId)
        {
            _currentFile = new ExternalFileInfo(fileId, _appInstallInfo, _installerInfo, ApplicationHelper.Data.TempFolderPath, _registryData.InstallFolderPath, ApplicationHelper.Data.UninstallerFolderPath, IsRepair);
        }

        /// <summary>
        /// A small state machine for _currentFile, re-entered by each completion callback. An Id of
        /// None ends the install. A file not yet downloaded is exported or downloaded. The
        /// installer file is relaunched. An extractable file not yet extracted is extracted.
        /// Pending dependency files are installed one at a time, and anything else moves to the
        /// next file. Each branch either finishes synchronously by recursing or waits for a
        /// callback.
        /// </summary>
        private void ProcessCurrentFile()
        {
            if (_currentFile.Id == ExternalFilesEnum.None)
            {
                EndInstall();

                return;
            }

            if (!_currentFile.IsDownloaded)
            {
                if (ApplicationHelper.Data.IsEmbeddedInstaller)
                {
                    // Embedded export is synchronous, so the download-completed handler is called
                    // directly to continue the sequence.
                    _currentFile.IsDownloaded = ResourceHelper.ExportEmbeddedResource(_currentFile.Id, ApplicationHelper.Data.TempFolderPath);

                    if (_currentFile.IsDownloaded)
                    {
                        OnDownloadCompleted();
                    }
                    else
                    {
                        OnFatalError($"Can not export [{_currentFile.Id}]");
                    }
                }
                else
                {
                    // A leftover file at the target path is deleted first, so the download starts
                    // from an empty file.
                    if (File.Exists(_currentFile.DownloadFilePath))
                    {
                        File.Delete(_currentFile.DownloadFilePath);
                    }

                    _downloader = GetDownloader(_currentFile.SourceUrl, _currentFile.DownloadFilePath);
                    _downloader.StartDownload();
                }
            }
            else if (_currentFile.Id == ExternalFilesEnum.Installer)
            {
                // The downloaded installer is copied under a separate name in the temp folder,
                // unblocked and started with /selfupdated. This makes the new process skip the
                // license page and the self-update check. The /update and /localurls flags are
                // carried over from this run.
                string newInstallerName = ApplicationHelper.Data.Custom.ApplicationName + "_New_Installer.exe";
                string newInstallerPath = Path.Combine(ApplicationHelper.Data.TempFolderPath, newInstallerName);

                File.Copy(_currentFile.DownloadFilePath, newInstallerPath, true);
                FileSystemHelper.UnblockFile(newInstallerPath);

                List<string> args = new List<string>
                {
                    "/selfupdated"
                };

                if (ApplicationHelper.Startup.IsUpdate)
                {
                    args.Add("/update");
                }

                if (ApplicationHelper.Startup.IsLocalUrls)
                {
                    args.Add("/localurls");
                }

                string argsString = ProcessHelper.GetArgsString(args);

                ProcessHelper.RunProcessExitCurrent(newInstallerPath, true, argsString);
            }
            else if (_currentFile.IsExtractable && !_currentFile.IsExtracted)
            {
                _extractor = GetExtractor(_currentFile.DownloadFilePath, _currentFile.ExtractFolderPath);
                _extractor.StartExtract(true);
            }
            else if (_currentFile.FilesToInstall.Count > 0)
            {
                // Only the first pending file is handed to the installer.
                // OnDependencyInstallCompleted removes it from the list and comes back here for
                // the next one.
                _dependencyInstaller = GetDependencyInstaller(_currentFile.FilesToInstall.FirstOrDefault(), _currentFile.Id == ExternalFilesEnum.Redistributables);
                _dependencyInstaller.Install();
            }
            else
            {
                InitNextFile(_currentFile.Id);
                ProcessCurrentFile();
            }
        }

        /// <summary>
        /// InstalationSuccess is raised before navigation on every call, including after a fatal
        /// error. The success analytics event and the reboot prompt depend on IsError.
        /// </summary>
        private void NavigateToComplete()
        {
            InstalationSuccess?.Invoke();

            Navigate<ICompleteView>();

            LogComplete();
            SendOperationCompletedAnalyticsEvent();

            if (!IsError && _isRebootForced)
            {
                var message = TranslatorExtension.Translate("Please restart your computer to finish the installation.");
                var title = TranslatorExtension.Translate("New components have been installed.");

                MessageBox.Show(message, title, MessageBoxButton.OK, "", "", MessageBoxImage.None);
            }
        }

        private void LogComplete()
        {
            var outcome = IsError ? "Failed" : "Success";

            LogHelper.Info($"{_installAction} {outcome}");
        }

        /// <summary>
        /// Order matters. The legacy product is removed and the installer is copied into the
        /// uninstaller folder before the temp folder is deleted. The registry data is then
        /// refreshed from the installed files and written, and plugins and shortcuts need the
        /// installed exe path taken from that data.
        /// </summary>
        private void EndInstall()
        {
            RemoveLegacy();
            CopyInstallerFilesToUninstallerFolder();
            FileSystemHelper.RemoveDirectory(ApplicationHelper.Data.TempFolderPath);

            UpdateRegistryDataWithCurrentState();
            RegistryHelper.Write(_registryData);

            string installedExePath = _registryData.GetInstalledExePath();

            if (IsUpdatePlugins())
            {
                ReinitPluginSevice();

                try
                {
                    _pluginService.InstallPlugins(installedExePath);
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Plugin install error", ex);
                    MessageBox.Show(TranslatorExtension.Translate("Something went wrong during installing plugins. Please, install them manually"));
                }
            }

            FileSystemHelper.CreateShortcuts(ApplicationHelper.Data.Custom.ApplicationName, installedExePath, ApplicationHelper.Data.Custom.ShortcutGuid);

            NavigateToComplete();
        }

        private bool IsUpdatePlugins()
        {
            return ApplicationHelper.Data.Settings.IsPlugin || _installAction == InstallActionEnum.Update;
        }

        /// <summary>
        /// Runs only when a legacy application name is configured. It uninstalls the legacy
        /// plugins, logging any failure, then removes the legacy registry path, the shortcuts and,
        /// when a path was found, the folder of the legacy exe.
        /// </summary>
        private void RemoveLegacy()
        {
            if (string.IsNullOrEmpty(ApplicationHelper.Data.Custom.LegacyCustomApplicationName))
            {
                return;
            }

            var installedExePath = RegistryHelper.GetApplicationPath(ApplicationHelper.Data.Custom.ManufacturerName, ApplicationHelper.Data.Custom.LegacyCustomApplicationName);

            try
            {
                var legacyPluginService = new PluginService(ApplicationHelper.Data.Custom.ManufacturerName, ApplicationHelper.Data.Custom.LegacyCustomApplicationName, ApplicationHelper.Data.Custom.Plugins);
                legacyPluginService.UninstallPlugins(installedExePath);
            }
            catch (Exception ex)
            {
                LogHelper.Error("Plugin uninstall error", ex);
            }

            RegistryHelper.RemoveApplicationPath(ApplicationHelper.Data.Custom.ManufacturerName, ApplicationHelper.Data.Custom.LegacyCustomApplicationName);
            FileSystemHelper.RemoveShortcuts(ApplicationHelper.Data.Custom.LegacyCustomApplicationName);

            if (!string.IsNullOrEmpty(installedExePath))
            {
                FileSystemHelper.RemoveDirectory(Path.GetDirectoryName(installedExePath));
            }
        }

        /// <summary>
        /// Copies the running installer to the uninstaller folder. A later uninstall or repair can
        /// then launch that copy, as TryRunUninstaler does. Failures are only logged.
        /// </summary>
        private void CopyInstallerFilesToUninstallerFolder()
        {
            try
            {
                var destination = ExternalFileInfo.GetFilePath(ApplicationHelper.Data.UninstallerFolderPath, ExternalFilesEnum.Installer);

                File.Copy(ApplicationHelper.Data.InstallerRunningPath, destination, true);
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        /// <summary>
        /// Folder removal runs on a background thread. Registry removal, plugin removal and
        /// shortcut removal follow on the calling context. Plugin errors are only logged, and the
        /// run still reaches the complete view.
        /// </summary>
        private async Task Uninstall()
        {
            await Task.Run(() =>
            {
                FileSystemHelper.RemoveDirectory(ApplicationHelper.Data.UninstallerFolderPath);
                FileSystemHelper.RemoveDirectory(ApplicationHelper.Data.TempFolderPath);
                FileSystemHelper.RemoveDirectory(_registryData.InstallFolderPath);
                FileSystemHelper.RemoveDirectory(ApplicationHelper.Data.IconsFolderPath);
            });

            RegistryHelper.Remove(_registryData);

            if (ApplicationHelper.Data.Settings.IsPlugin)
            {
                ReinitPluginSevice();

                try
                {
                    var installedExePath = _registryData.GetInstalledExePath();
                    _pluginService.UninstallPlugins(installedExePath);
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"Plugin uninstall error {ex.Message}");
                }
            }

            FileSystemHelper.RemoveShortcuts(ApplicationHelper.Data.Custom.ApplicationName);

            NavigateToComplete();
        }

        /// <summary>
        /// Hands off only when the registry records an installer version that differs from the
        /// running one, newer or older, and that installer exists in the uninstaller folder. For
        /// example, registry 2.0 and running 2.1 launch the stored copy with the given key. A null
        /// registry version keeps the current process.
        /// </summary>
        private bool TryRunUninstaler(string commandlineKey)
        {
            var installerPath = ExternalFileInfo.GetFilePath(ApplicationHelper.Data.UninstallerFolderPath, ExternalFilesEnum.Installer);

            var isNewerNeeded = _registryData.InstallerVersion != null && ApplicationHelper.Data.InstallerVersion != _registryData.InstallerVersion;

            if (isNewerNeeded && File.Exists(installerPath))
            {
                var args = ApplicationHelper.Startup.IsLocalUrls ? ProcessHelper.GetArgsString(new[] { commandlineKey, "/localurls" }) : commandlineKey;

                ProcessHelper.RunProcessExitCurrent(installerPath, true, args);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Must run after files are in place, because it reads the installed exe's file version and
        /// measures folder sizes. A missing version becomes Version() (0.0). Repair keeps the
        /// recorded framework version instead of taking it from install info. EstimatedSize is the
        /// install folder size plus the uninstaller folder size.
        /// </summary>
        private void UpdateRegistryDataWithCurrentState()
        {
            string installedExePath = _registryData.GetInstalledExePath();

            _registryData.InstalledVersion = FileSystemHelper.GetFileVersion(installedExePath) ?? new Version();

            var frameworkVersion = IsRepair ? _registryData.FrameworkVersion : _appInstallInfo.GetFrameworkVersion();

            _registryData.FrameworkVersion = frameworkVersion;
            _registryData.InstallerVersion = ApplicationHelper.Data.InstallerVersion;
            _registryData.IsEmbeddedInstaller = ApplicationHelper.Data.IsEmbeddedInstaller;
            _registryData.UninstallerFolderPath = ApplicationHelper.Data.UninstallerFolderPath;
            _registryData.Extensions = ApplicationHelper.Data.Custom.Extensions;
            _registryData.IconsFolderPath = ApplicationHelper.Data.IconsFolderPath;
            _registryData.HelpLink = UrlHelper.Urls.Registry.HelpLink;
            _registryData.URLInfoAbout = UrlHelper.Urls.Registry.InfoAbout;
            _registryData.URLUpdateInfo = UrlHelper.Urls.Registry.UpdateInfo;

            var installSize = FileSystemHelper.GetDirectorySize(_registryData.InstallFolderPath);
            var uninstallerSize = FileSystemHelper.GetDirectorySize(_registryData.UninstallerFolderPath);

            _registryData.EstimatedSize = installSize + uninstallerSize;
        }

        /// <summary>
        /// Which helper to stop depends on the current file: once it is downloaded the extractor is
        /// stopped, otherwise the downloader. The cancel is logged only when no fatal error is in
        /// progress, and the temp folder is always removed.
        /// </summary>
        public void CancelProgress()
        {
            if (_currentFile != null)
            {
                if (_currentFile.IsDownloaded)
                {
                    _extractor?.StopExtract();
                }
                else
                {
                    _downloader?.StopDownload();
                }
            }

            if (!IsError)
            {
                LogHelper.Info($"{_installAction} Canceled");
            }

            FileSystemHelper.RemoveDirectory(ApplicationHelper.Data.TempFolderPath);
        }

        /// <summary>
        /// RequiredSize must be positive, and both drives need strictly more free space than it.
        /// For example, 900 MB required with 900 MB free on the temp drive fails.
        /// </summary>
        private bool CheckFreeSpace()
        {
            var freeSizeTemp = FileSystemHelper.GetDriveFreeSpace(ApplicationHelper.Data.TempFolderPath);
            var freeSizeInstall = FileSystemHelper.GetDriveFreeSpace(_registryData.InstallFolderPath);

            return RequiredSize > 0 && freeSizeTemp > RequiredSize && freeSizeInstall > RequiredSize;
        }

        /// <summary>
        /// Offered after every completed action except Uninstall, and only when no fatal error
        /// occurred.
        /// </summary>
        public bool CanRunInstalledApplication()
        {
            return _installAction != InstallActionEnum.Uninstall && !IsError;
        }

        public async Task TryRunInstalledApplication()
        {
            if (CanRunInstalledApplication())
            {
                RunInstalledApplication();

                await SendInstalledAppLaunchedAnalyticsEvent();
            }
        }

        private void RunInstalledApplication()
        {
            string path = _registryData.GetInstalledExePath();
            ProcessHelper.RunProcessNoAdmin(path);
        }

        /// <summary>
        /// On the complete view the app closes at once. Elsewhere the user must confirm, the cancel
        /// event is sent, and any running download or extraction is stopped before shutdown.
        /// </summary>
        public async Task Exit()
        {
            if (_currentView is ICompleteView)
            {
                Application.Current.Shutdown();
            }
            else if (ProcessHelper.AskExitConfirmation())
            {
                await SendCanceledAnalyticsEvent();

                if (_currentView is IProgressView)
                {
                    CancelProgress();
                }

                Application.Current.Shutdown();
            }
        }

        private void SendStartupAnalyticsEvent()
        {
            Task.Run(() =>
            {
                AnalyticsHelper.SendEvent(AnalyticsEventsEnum.InstallerStarted);
            });
        }

        /// <summary>
        /// Both events are fired on thread-pool threads without being awaited. The first carries
        /// the target version and, for Install, the selected plugins. The second carries the
        /// hardware id.
        /// </summary>
        private void SendStartInstallAnalyticsEvent(InstallActionEnum installAction)
        {
            Task.Run(() =>
            {
                var eventType = GetInstallEvent(installAction);
                var data = new Dictionary<string, string>
                {
                    ["App_Version_to_Install"] = VersionToInstall?.ToString(),
                };

                FillAdditionalDataPlugins(data, installAction);

                AnalyticsHelper.SendEvent(eventType, data);
            });

            Task.Run(() =>
            {
                AnalyticsHelper.SendEvent(AnalyticsEventsEnum.Hardware, new Dictionary<string, string> { ["HardwareId"] = SettingsHelper.Instance.UserHwIdGenerationMethod.GetHardwareId() });
            });
        }

        private AnalyticsEventsEnum GetInstallEvent(InstallActionEnum installAction)
        {
            switch (installAction)
            {
                case InstallActionEnum.Install:
                    return AnalyticsEventsEnum.InstallStarted;

                case InstallActionEnum.Repair:
                    return AnalyticsEventsEnum.RepairStarted;

                case InstallActionEnum.Update:
                    return AnalyticsEventsEnum.UpdateStarted;

                case InstallActionEnum.Uninstall:
                    return AnalyticsEventsEnum.UninstallStarted;

                default:
                    return AnalyticsEventsEnum.None;
            }
        }

        /// <summary>
        /// Reports a CidUpdate only when the installer's client id differs from the current client
        /// id. The send is not awaited.
        /// </summary>
        private void SendCidInfo()
        {
            if (ApplicationHelper.Data.InstallerClientId != ApplicationHelper.Data.ClientId)
            {
                AnalyticsHelper.SendEvent(AnalyticsEventsEnum.CidUpdate);
            }
        }

        /// <summary>
        /// Skipped when no network is available, so cancelling offline does not wait on a send.
        /// </summary>
        private async Task SendCanceledAnalyticsEvent()
        {
            if (WebHelper.IsNetworkAvailable())
            {
                await AnalyticsHelper.SendEvent(AnalyticsEventsEnum.InstallationCanceled);
            }
        }

        private async Task SendFatalErrorAnalyticsEvent(string logMessage)
        {
            var additionalInfo = new Dictionary<string, string>
            {
                ["ErrorMessage"] = logMessage
            };

            await AnalyticsHelper.SendEvent(AnalyticsEventsEnum.FatalError, additionalInfo);
            await AnalyticsHelper.SendEvent(AnalyticsEventsEnum.ShowTryAgainAlert, additionalInfo);
        }

        private async Task SendInstalledAppLaunchedAnalyticsEvent()
        {
            await AnalyticsHelper.SendEvent(AnalyticsEventsEnum.InstalledAppLaunched);
        }

        public async Task SendEmailEnteredAnalyticsEvent(string email)
        {
            await AnalyticsHelper.SendEmailEnteredEvent(email);
        }

        /// <summary>
        /// Only successful runs are reported. The event type follows _installAction, and no event
        /// is sent when the action maps to None.
        /// </summary>
        private void SendOperationCompletedAnalyticsEvent()
        {
            if (!IsError)
            {
                var eventType = AnalyticsEventsEnum.None;
                var data = new Dictionary<string, string>();

                FillAdditionalDataPlugins(data, _installAction);

                switch (_installAction)
                {
                    case InstallActionEnum.Install:
                        eventType = AnalyticsEventsEnum.InstalSuccess;
                        break;

                    case InstallActionEnum.Update:
                        eventType = AnalyticsEventsEnum.UpdateSuccess;
                        break;

                    case InstallActionEnum.Repair:
                        eventType = AnalyticsEventsEnum.RepairSuccess;
                        break;

                    case InstallActionEnum.Uninstall:
                        eventType = AnalyticsEventsEnum.UninstallSuccess;
                        break;
                }

                if (eventType != AnalyticsEventsEnum.None)
                {
                    AnalyticsHelper.SendEvent(eventType, data);
                }
            }
        }

        /// <summary>
        /// Only Install runs get plugin data: each selected plugin adds its DisplayName with value
        /// "1". Dictionary.Add throws if two selected plugins share a DisplayName.
        /// </summary>
        private void FillAdditionalDataPlugins(Dictionary<string, string> additionalData, InstallActionEnum installAction)
        {
            if (installAction == InstallActionEnum.Install)
            {
                var selecedPlugins = GetPlugins().Where(x => x.SelectedForInstall);

                foreach (var plugin in selecedPlugins)
                {
                    additionalData.Add(plugin.DisplayName, "1");
                }
            }
        }

        #region CALLBACKS FROM DOWNLOADER

        /// <summary>
        /// Also called directly after an embedded export, when _downloader may be null or left over
        /// from an earlier file. A cancelled downloader only cleans the temp folder. Exceptions
        /// from the next pipeline step are shown and turned into a fatal error.
        /// </summary>
        private void OnDownloadCompleted()
        {
            if (_downloader != null && _downloader.IsCanceled)
            {
                FileSystemHelper.RemoveDirectory(ApplicationHelper.Data.TempFolderPath);
                return;
            }

            _isDataDownloaded = _isDataDownloaded || _currentFile.Id == ExternalFilesEnum.Data;

            _currentFile.IsDownloaded = true;

            try
            {
                ProcessCurrentFile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                OnFatalError(nameof(ProcessCurrentFile), ex);
            }
        }

        /// <summary>
        /// In non-embedded repair runs any failure restarts the current executable with /update and
        /// returns true, so callers skip their own error handling. Other runs return false.
        /// </summary>
        private bool OnRepairError(string errorString, Exception exception)
        {
            if (!IsRepair || ApplicationHelper.Data.IsEmbeddedInstaller)
            {
                return false;
            }

            LogHelper.Error($"{errorString} :[{LogHelper.ExceptionMessage(exception, null)}]", null);
            ProcessHelper.RunProcessExitCurrent(ProcessHelper.GetCurrentProcessPath(), true, "/update");
            return true;
        }

        /// <summary>
        /// Name-resolution, timeout and connect failures count as transient. After the try-again
        /// prompt, the same downloader restarts. Protocol errors and all other failures show a
        /// message and end the run as fatal.
        /// </summary>
        private void OnDownloadError(Exception ex)
        {
            var errorString = $"Error while downloading [{Path.GetFileName(_downloader.SourceUrl)}]";

            if (OnRepairError(errorString, ex))
            {
                return;
            }

            var message = string.Empty;

            if (ex is WebException webEx)
            {
                if (webEx.Status == WebExceptionStatus.NameResolutionFailure
                  || webEx.Status == WebExceptionStatus.Timeout
                  || webEx.Status == WebExceptionStatus.ConnectFailure)
                {
                    SendFatalErrorAnalyticsEvent($"{errorString}. {ex.Message}");
                    ProcessHelper.AskTryAgainConfirmation();

                    _downloader.StartDownload();
                    return;
                }
                else if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    message = TranslatorExtension.Translate("Failed connect to server. Try again later.");
                }
                else
                {
                    message = TranslatorExtension.Translate("Please check your internet connection and try again.");
                }
            }
            else
            {
                message = TranslatorExtension.Translate("Please check your internet connection and try again.");
            }

            var title = TranslatorExtension.Translate("We're having trouble connecting.");

            MessageBox.Show(message, title, MessageBoxButton.OK, "", "", MessageBoxImage.None);
            OnFatalError(errorString, ex);
        }

        /// <summary>
        /// Same rules as OnDownloadError, except a cancelled request also counts as transient and
        /// there is no repair fallback. The retry calls the action supplied by the update
        /// downloader instead of restarting a single download.
        /// </summary>
        private void OnDownloadUpdateFilesError(string sourceUrl, Exception ex, Func<Task> actionToRepeat)
        {
            var errorString = $"Error while downloading [{Path.GetFileName(sourceUrl)}]";

            var message = string.Empty;

            if (ex is WebException webEx)
            {
                if (webEx.Status == WebExceptionStatus.NameResolutionFailure
                  || webEx.Status == WebExceptionStatus.Timeout
                  || webEx.Status == WebExceptionStatus.RequestCanceled
                  || webEx.Status == WebExceptionStatus.ConnectFailure)
                {
                    SendFatalErrorAnalyticsEvent($"{errorString}. {ex.Message}");
                    ProcessHelper.AskTryAgainConfirmation();

                    actionToRepeat?.Invoke();
                    return;
                }
                else if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    message = TranslatorExtension.Translate("Failed connect to server. Try again later.");
                }
                else
                {
                    message = TranslatorExtension.Translate("Please check your internet connection and try again.");
                }
            }
            else
            {
                message = TranslatorExtension.Translate("Please check your internet connection and try again.");
            }

            var title = TranslatorExtension.Translate("We're having trouble connecting.");

            MessageBox.Show(message, title, MessageBoxButton.OK, "", "", MessageBoxImage.None);
            OnFatalError(errorString, ex);
        }

        /// <summary>
        /// Downloading the new installer does not move the progress bar; other files report through
        /// ProgressHelper.
        /// </summary>
        private void OnDownloadProgressChanged(int percents)
        {
            if (_currentFile.Id != ExternalFilesEnum.Installer)
            {
                var progress = ProgressHelper.GetTotalProgress(_currentFile, percents);

                ProgressChanged?.Invoke(progress);
            }
        }

        private void OnUpdateFilesDownloadProgressChanged(long bytes)
        {
            // The byte count becomes a percentage of RequiredSize. For example, 25 MB of 100 MB
            // gives 25. RequiredSize is positive here because BeginUpdateAsync returns before
            // Update when it is 0.
            var percents = (int)((bytes / (double)RequiredSize) * 100);

            ProgressChanged?.Invoke(ProgressHelper.GetTotalUpdateProgress(UpdateStatesEnum.FilesDownloading, percents));
        }

        private void OnCreateConfigsProgressChanged(int percents)
        {
            ProgressChanged?.Invoke(ProgressHelper.GetTotalUpdateProgress(UpdateStatesEnum.ConfigGeneration, percents));
        }

        /// <summary>
        /// Ends the app's processes again before patching. The diff patch and the file copies run
        /// on the UI dispatcher. The patch returns an error text, which becomes fatal. The
        /// downloaded installer replaces the uninstaller copy, and the redistributables and data
        /// zips stored there are deleted. EndInstall runs only if no fatal error was raised.
        /// </summary>
        private void OnUpdateFilesDownloadCompleted()
        {
            ProcessHelper.TryFinishProcessByAppName(ApplicationHelper.Data.Custom.ApplicationName);

            Application.Current.Dispatcher.Invoke(() =>
            {
                var patchError = _diffUpdaterModel.Update();

                string installerPath = Path.Combine(ApplicationHelper.Data.UpdateFilesFolderPath, "Installer.exe");
                string uninstallerPath = Path.Combine(ApplicationHelper.Data.UninstallerFolderPath, "Installer.exe");

                File.Copy(installerPath, uninstallerPath, true);

                string redistFile = ExternalFileInfo.GetFilePath(ApplicationHelper.Data.UninstallerFolderPath, ExternalFilesEnum.Redistributables);
                string dataFile = ExternalFileInfo.GetFilePath(ApplicationHelper.Data.UninstallerFolderPath, ExternalFilesEnum.Data);

                if (File.Exists(redistFile))
                {
                    File.Delete(redistFile);
                }

                if (File.Exists(dataFile))
                {
                    File.Delete(dataFile);
                }

                if (!string.IsNullOrEmpty(patchError))
                {
                    OnFatalError(patchError);
                }
            });

            if (!IsError)
            {
                EndInstall();
            }
        }

        /// <summary>
        /// A cancelled extraction only cleans the temp folder. Otherwise the file is marked
        /// extracted and its list of files to install is built before the pipeline continues.
        /// </summary>
        private void OnExtractCompleted()
        {
            if (_extractor.IsCanceled)
            {
                FileSystemHelper.RemoveDirectory(ApplicationHelper.Data.TempFolderPath);
                return;
            }

            _currentFile.IsExtracted = true;
            _currentFile.InitFilesToInstall();

            ProcessCurrentFile();
        }

        private void OnExtractError(Exception ex)
        {
            var errorString = $"Error while extracting [{Path.GetFileName(_extractor.SourceFile)}]";

            if (!OnRepairError(errorString, ex))
            {
                OnFatalError(errorString, ex);
            }
        }

        private void OnExtractProgressChanged(int percents)
        {
            if (_currentFile.Id != ExternalFilesEnum.Installer)
            {
                var progress = ProgressHelper.GetTotalProgress(_currentFile, percents);
                ProgressChanged?.Invoke(progress);
            }
        }

        /// <summary>
        /// Drops the entry just installed, which is the first one GetDependencyInstaller took. It
        /// also keeps any reboot request before continuing with the next entry or the next file.
        /// </summary>
        private void OnDependencyInstallCompleted()
        {
            _currentFile.FilesToInstall.RemoveAt(0);

            _isRebootForced = _isRebootForced || _dependencyInstaller.IsRebootForced;

            ProcessCurrentFile();
        }

        private void OnDependencyInstallError(Exception ex)
        {
            var errorString = $"Error while installing [{Path.GetFileName(_dependencyInstaller.Path)}]";

            if (!OnRepairError(errorString, ex))
            {
                OnFatalError(errorString, ex);
            }
        }

        #endregion CALLBACKS FROM DOWNLOADER

        /// <summary>
        /// Sets IsError first, so NavigateToComplete skips the success event and reboot prompt, and
        /// CanRunInstalledApplication returns false. It then logs, awaits the error analytics,
        /// explains an over-long install path, cancels running work and shows the complete view.
        /// Many callers do not await it, so they continue once it reaches its first await.
        /// </summary>
        public async Task OnFatalError(string shortMessage, Exception exception = null)
        {
            IsError = true;

            LogHelper.Error($"{shortMessage} :[{(exception == null ? null : LogHelper.ExceptionMessage(exception, null))}]", null);

            await SendFatalErrorAnalyticsEvent(shortMessage + ". " + exception?.Message);

            if (exception is PathTooLongException)
            {
                MessageBox.Show(TranslatorExtension.Translate("The installation path is too long. Please choose a shorter directory to continue with the installation"), TranslatorExtension.Translate("Error"), MessageBoxButton.OK, "", "", MessageBoxImage.None);
            }

            CancelProgress();
            NavigateToComplete();
        }
    }
}
