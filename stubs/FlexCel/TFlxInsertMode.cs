// Replacement of FlexCel.Core.TFlxInsertMode: ShiftRangeDown moves only the cells in the columns of the range.
namespace FlexCel.Core
{
    public enum TFlxInsertMode
    {
        ShiftRangeDown
    }
}
