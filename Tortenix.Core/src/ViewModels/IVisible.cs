/*
 * Declares one method through which an implementer receives a visibility flag.
 */
namespace Tortenix.Core.ViewModels
{
    public interface IVisible
    {
        void IsVisible(bool isVisble);
    }
}
