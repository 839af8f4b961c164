/*
 * Main view contract that extends IView with ShowDialog, which returns a nullable bool.
 */
namespace Installer.Interfaces.Views
{
    public interface IMainView : IView
    {
        bool? ShowDialog();
    }
}
