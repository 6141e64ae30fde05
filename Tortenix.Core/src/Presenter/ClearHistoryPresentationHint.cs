/*
 * Presentation hint with no members; the presenter reacts to its type alone.
 */
using MvvmCross.ViewModels;

namespace Tortenix.Core.Presenter
{
    public class ClearHistoryPresentationHint : MvxPresentationHint
    {
    }
}
