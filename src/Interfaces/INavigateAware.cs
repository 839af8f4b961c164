/*
 * Declares one callback, OnNavigateTo, for types that need to know when navigation reaches them.
 */
namespace Installer.Interfaces
{
    public interface INavigateAware
    {
        void OnNavigateTo();
    }
}
