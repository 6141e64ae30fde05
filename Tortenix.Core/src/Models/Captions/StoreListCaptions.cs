/*
 * Caption holder for the store list screen; it has no members yet.
 */
namespace Tortenix.Core.Models.Captions
{
    public class StoreListCaptions
    {
    }
}
