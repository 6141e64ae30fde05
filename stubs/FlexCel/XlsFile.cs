// Replacement of FlexCel.XlsAdapter.XlsFile over NPOI: reads an .xls (HSSF) or .xlsx (XSSF) workbook
// by its content and saves it in the same format.
using System.IO;
using FlexCel.Core;
using NPOI.SS.UserModel;

namespace FlexCel.XlsAdapter
{
    public class XlsFile : ExcelFile
    {
        private readonly IWorkbook workbook;
        private readonly bool allowOverwritingFiles;
        private int activeSheet;

        public XlsFile(string fileName) : this(fileName, false)
        {
        }

        public XlsFile(string fileName, bool allowOverwritingFiles) : this(File.ReadAllBytes(fileName), allowOverwritingFiles)
        {
        }

        public XlsFile(Stream stream, bool allowOverwritingFiles) : this(ReadAll(stream), allowOverwritingFiles)
        {
        }

        private XlsFile(byte[] content, bool allowOverwritingFiles)
        {
            // NPOI reads from a copy, so the caller's file or stream stays free for saving.
            workbook = WorkbookFactory.Create(new MemoryStream(content));
            this.allowOverwritingFiles = allowOverwritingFiles;
            activeSheet = workbook.ActiveSheetIndex + 1;
        }

        private static byte[] ReadAll(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }

        private ISheet Sheet => workbook.GetSheetAt(activeSheet - 1);

        public override int ActiveSheet
        {
            get => activeSheet;
            set => activeSheet = value;
        }

        public override int SheetCount => workbook.NumberOfSheets;

        public override int RowCount => Sheet.PhysicalNumberOfRows == 0 ? 0 : Sheet.LastRowNum + 1;

        public override object GetCellValue(int row, int col)
        {
            ICell cell = GetCell(row, col);
            if (cell == null)
                return null;

            // Unlike FlexCel, which returns a TFormula object for a formula cell, this returns the
            // cached result of the formula. An error value comes back as its text instead of
            // FlexCel's error enum.
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    return cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.Error:
                    return FormulaError.ForInt(cell.ErrorCellValue).String;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only a double is stored as a number. An int, DateTime or bool is stored as text through
        /// ToString, whereas FlexCel stores such values as numbers or truth values.
        /// </summary>
        public override void SetCellValue(int row, int col, object value)
        {
            ICell cell = GetOrCreateCell(row, col);
            if (value == null)
                cell.SetBlank();
            else if (value is double number)
                cell.SetCellValue(number);
            else
                cell.SetCellValue(value.ToString());
        }

        public override bool GetRowHidden(int row)
        {
            return Sheet.GetRow(row - 1)?.ZeroHeight ?? false;
        }

        public override void Save(string fileName)
        {
            using (var stream = new FileStream(fileName, allowOverwritingFiles ? FileMode.Create : FileMode.CreateNew))
            {
                workbook.Write(stream, false);
            }
        }

        public override void Save(Stream stream)
        {
            workbook.Write(stream, true);
        }

        public override void InsertAndCopyRange(TXlsCellRange sourceRange, int destRow, int destCol, int count, TFlxInsertMode insertMode)
        {
            int height = sourceRange.Bottom - sourceRange.Top + 1;
            int width = sourceRange.Right - sourceRange.Left + 1;
            int shift = height * count;

            // The cells under destRow in the destination columns move down to make room.
            for (int row = Sheet.LastRowNum + 1; row >= destRow; row--)
                for (int col = destCol; col < destCol + width; col++)
                    CopyCell(GetCell(row, col), row + shift, col);

            for (int copy = 0; copy < count; copy++)
                for (int row = 0; row < height; row++)
                    for (int col = 0; col < width; col++)
                    {
                        int fromRow = sourceRange.Top + row;
                        int fromCol = sourceRange.Left + col;
                        // A source cell that was moved above is read from where it is now.
                        if (fromRow >= destRow && fromCol >= destCol && fromCol < destCol + width)
                            fromRow += shift;
                        CopyCell(GetCell(fromRow, fromCol), destRow + copy * height + row, destCol + col);
                    }
        }

        public override void DeleteRange(TXlsCellRange cellRange, TFlxInsertMode insertMode)
        {
            int height = cellRange.Bottom - cellRange.Top + 1;
            int lastRow = Sheet.LastRowNum + 1;

            // The cells below the range in its columns move up into it.
            for (int row = cellRange.Top; row <= lastRow; row++)
                for (int col = cellRange.Left; col <= cellRange.Right; col++)
                    CopyCell(GetCell(row + height, col), row, col);
        }

        private ICell GetCell(int row, int col)
        {
            return Sheet.GetRow(row - 1)?.GetCell(col - 1);
        }

        private ICell GetOrCreateCell(int row, int col)
        {
            IRow sheetRow = Sheet.GetRow(row - 1) ?? Sheet.CreateRow(row - 1);
            return sheetRow.GetCell(col - 1) ?? sheetRow.CreateCell(col - 1);
        }

        private void CopyCell(ICell from, int row, int col)
        {
            ICell old = GetCell(row, col);
            if (old == from)
                return;
            if (old != null)
                old.Row.RemoveCell(old);
            if (from == null)
                return;

            ICell to = GetOrCreateCell(row, col);
            to.CellStyle = from.CellStyle;
            switch (from.CellType)
            {
                case CellType.Numeric:
                    to.SetCellValue(from.NumericCellValue);
                    break;
                case CellType.String:
                    to.SetCellValue(from.StringCellValue);
                    break;
                case CellType.Boolean:
                    to.SetCellValue(from.BooleanCellValue);
                    break;
                case CellType.Formula:
                    to.SetCellFormula(from.CellFormula);
                    break;
                case CellType.Error:
                    to.SetCellErrorValue(from.ErrorCellValue);
                    break;
                default:
                    to.SetBlank();
                    break;
            }
        }
    }
}
