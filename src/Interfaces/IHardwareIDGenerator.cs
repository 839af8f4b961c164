/*
 * Declares a single method that returns a hardware identifier as a string.
 */
namespace Installer.Interfaces
{
    public interface IHardwareIDGenerator
    {
        string GetHardwareId();
    }
}
