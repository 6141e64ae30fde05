// Replacement of FlexCel.Core.TXlsCellRange: a block of cells, 1-based, as FlexCelExcelParserService builds it.
namespace FlexCel.Core
{
    public class TXlsCellRange
    {
        public TXlsCellRange(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; }
        public int Left { get; }
        public int Bottom { get; }
        public int Right { get; }
    }
}
