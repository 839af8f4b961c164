/*
 * Empty base interface shared by the installer's page view interfaces, declaring no members.
 */
namespace Installer.Interfaces.Views
{
    public interface IView
    {
    }
}
