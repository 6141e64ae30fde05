/*
 * Passes an image as a byte array to be saved, returning nothing to the caller.
 */
namespace Tortenix.Core.Services.Interfaces
{
    public interface IEnsureSavedInGalery
    {
        void EnsureSaved(byte[] image);
    }
}
