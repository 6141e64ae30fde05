/*
 * Supplies a string identifying the device, obtained with no arguments.
 */
namespace Tortenix.Core.Services.Interfaces
{
    public interface IDeviceService
    {
        string GetIdentifier();
    }
}
