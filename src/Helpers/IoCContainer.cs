using Installer.Interfaces.Views;
using Installer.Models;
using Installer.ViewModels;
using Installer.Views;
using Unity;

namespace Installer.Helpers
{
    /// <summary>
    /// The application's Unity container. The model, the main window, the pages and their view models are
    /// singletons built here at once, so the view models hear InstallActionChanged and the main window hears
    /// CurrentViewChanged before the first navigation. Built on first use, on the UI thread.
    /// </summary>
    public static class IoCContainer
    {
        public static IUnityContainer Instance { get; } = Build();

        private static IUnityContainer Build()
        {
            var container = new UnityContainer();

            container.RegisterSingleton<InstallerModel>();
            container.RegisterSingleton<LicenseViewModel>();
            container.RegisterSingleton<SelectViewModel>();
            container.RegisterSingleton<ProgressViewModel>();
            container.RegisterSingleton<CompleteViewModel>();
            container.RegisterSingleton<IMainView, MainWindow>();
            container.RegisterSingleton<ILicenseView, LicenseView>();
            container.RegisterSingleton<ISelectView, SelectView>();
            container.RegisterSingleton<IProgressView, ProgressView>();
            container.RegisterSingleton<ICompleteView, CompleteView>();

            container.Resolve<IMainView>();
            container.Resolve<ILicenseView>();
            container.Resolve<ISelectView>();
            container.Resolve<IProgressView>();
            container.Resolve<ICompleteView>();

            return container;
        }
    }
}
