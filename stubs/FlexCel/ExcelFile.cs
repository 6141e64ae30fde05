// Replacement of FlexCel.Core.ExcelFile: the workbook members FlexCelExcelParserService and
// ExcelLoaderService call; rows, columns and sheets are 1-based.
using System.IO;

namespace FlexCel.Core
{
    public abstract class ExcelFile
    {
        // Formula references are not moved on insert or delete here, so this setting has nothing to keep.
        public static bool KeepMaxRowsAndColumnsWhenUpdating { get; set; }

        public abstract int ActiveSheet { get; set; }

        public abstract int SheetCount { get; }

        public abstract int RowCount { get; }

        /// <summary>Null for an empty cell, double for a number, string for text, bool for a truth value.</summary>
        public abstract object GetCellValue(int row, int col);

        public abstract void SetCellValue(int row, int col, object value);

        public abstract bool GetRowHidden(int row);

        public abstract void Save(string fileName);

        public abstract void Save(Stream stream);

        public abstract void InsertAndCopyRange(TXlsCellRange sourceRange, int destRow, int destCol, int count, TFlxInsertMode insertMode);

        public abstract void DeleteRange(TXlsCellRange cellRange, TFlxInsertMode insertMode);
    }
}
