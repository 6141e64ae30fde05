/*
 * Reads and writes spreadsheets through FlexCel: caption sheets become UIElement lists, article
 * rows become ArticleViewModels, and articles are written back by rewriting or appending rows.
 * Each operation opens a workbook through IExcelLoaderService, from a stream if one is given
 * (rewound first) or else from a path, and each has a Task.Run wrapper for async use. The layout
 * is chosen by whether row 1 is hidden. If it is, row 1 holds table-field names, row 2 labels and
 * content starts at row 3; otherwise row 1 holds labels and content starts at row 2. Most methods
 * record errors in the shared taskResult field and report them through TaskResultHandling, while
 * CreateArticlesFromExcel returns its own result; saving and label-model creation run under a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using MvvmCross;
using MvvmCross.Base;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.ViewModels;

namespace Tortenix.Shared.Services
{
    public sealed class FlexCelExcelParserService : IExcelParserService
    {
        /// <summary>
        /// Column 1 of a caption sheet holds the object name and column 2 holds its caption.
        /// </summary>
        private const int objNameColumn = 1;
        private const int captionDescColumn = 2;
        /// <summary>
        /// Compared case-insensitively, through ToUpper on both sides, against the row-1 value of a
        /// column in the hidden-row layout; a match drops that column.
        /// </summary>
        private const string ignoreArticleFieldsKey = "Ignore";
        /// <summary>
        /// Used as a row number: the hidden row 1 that holds table-field names.
        /// </summary>
        private const int articleTableFieldIndex = 1;
        private const int articleLabelRowIndex = 2;
        private const int articleContentStartRowIndex = 3;

        /// <summary>
        /// Taken only by SaveArticlesToExcel and CreateLabelArticleModelFromExcel.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Collects the error of the current operation until TaskResultHandling reports it and
        /// swaps in a fresh instance.
        /// </summary>
        private TaskResult<bool> taskResult = new TaskResult<bool>();

        /// <summary>
        /// Hands the accumulated taskResult and the display options to IExceptionHandler, then
        /// replaces the field so the next operation starts with an empty result.
        /// </summary>
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            taskResult = new TaskResult<bool>();
        }

        public Task<List<UIElement>> LoadDefaultUIElementsAsync(Stream stream = null)
        {
            return Task.Run(() => LoadDefaultUIElements(stream));
        }

        /// <summary>
        /// Returns null when no workbook could be obtained. Otherwise it returns one element per
        /// row, on every sheet, that has a non-blank name.
        /// </summary>
        public List<UIElement> LoadDefaultUIElements(Stream stream = null)
        {
            List<UIElement> elements = null;
            XlsFile xls;

            if (stream != null)
            {
                // Rewinds so the loader reads from the start even if the stream was read before.
                stream.Position = 0;
                xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(stream) as XlsFile;
            }
            else
            {
                // Without a stream the loader's default captions workbook is used instead of a
                // path.
                xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetDefaultCaptionsExcel() as XlsFile;
            }

            if (xls != null)
            {
                elements = new List<UIElement>();

                for (int sheet = 1; sheet <= xls.SheetCount; sheet++)
                {
                    xls.ActiveSheet = sheet;

                    // RowCount is read again after each ActiveSheet switch, so every sheet is
                    // scanned to its own end; row 1 is skipped as a header.
                    for (int row = 2; row <= xls.RowCount; row++)
                    {
                        // Numbers and other non-string values are read as their text.
                        string objName = xls.GetCellValue(row, objNameColumn)?.ToString();

                        // Blank rows are skipped rather than ending the scan, unlike
                        // GetLastRowInCol.
                        if (!string.IsNullOrWhiteSpace(objName))
                        {
                            string caption = xls.GetCellValue(row, captionDescColumn)?.ToString();

                            // A row with a name but no caption still yields an element, with the
                            // caption "unknown".
                            if (string.IsNullOrWhiteSpace(caption))
                            {
                                caption = "unknown";
                            }

                            UIElement element = new UIElement()
                            {
                                id = -1,
                                ObjName = objName.Trim(),
                                UICaption = new List<UICaption>() { new UICaption() { Bezeichnung = caption.Trim() } }
                            };

                            elements.Add(element);
                        }
                    }
                }
            }
            else
            {
                // Reported as an error; the method then returns null.
                taskResult.SetError(ErrorCode.EXCEL_PARSER, "Excel-Datei null", "");
            }

            // Runs on both branches, so whatever taskResult holds goes to the exception handler
            // before the method returns.
            TaskResultHandling();

            return elements;
        }

        public Task<TaskResult<List<ArticleViewModel>>> CreateArticlesFromExcelAsync(string xlsPath, Pl pl, Stream stream = null)
        {
            return Task.Run(() => CreateArticlesFromExcel(xlsPath, pl, stream));
        }

        /// <summary>
        /// Errors here are returned in the result instead of going through the shared taskResult.
        /// Any exception leaves the article list unset.
        /// </summary>
        public TaskResult<List<ArticleViewModel>> CreateArticlesFromExcel(string xlsPath, Pl pl, Stream stream = null)
        {
            TaskResult<List<ArticleViewModel>> result = new TaskResult<List<ArticleViewModel>>();

            try
            {
                XlsFile xls;

                if (stream != null)
                {
                    stream.Position = 0;
                    xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(stream) as XlsFile;
                }
                else
                {
                    xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(xlsPath) as XlsFile;
                }

                if (xls != null)
                {
                    // Counts contiguous non-empty cells in column 1 from row 1, header rows
                    // included. For example, in the hidden layout with articles in rows 3–7 and
                    // row 8 empty, lastRow is 7 and rows 3..7 give five articles.
                    int lastRow = GetLastRowInCol(xls, 1);

                    // A hidden row 1 marks the three-row layout with table-field names.
                    List<ArticleViewModel> articles = xls.GetRowHidden(1)
                        ? CreateArticlesWithHiddenFields(lastRow, xls, xlsPath)
                        : CreateArticlesWithNoHiddenFields(lastRow, xls, xlsPath);

                    result.SetResult(articles, true, null);

                    // Reached only when parsing succeeded.
                    xls.DisposeIfDisposable();
                    xls = null;
                }
                else
                {
                    result.SetError(ErrorCode.EXCEL_PARSER, "ExcelParser Xls null, Pfad: " + xlsPath, "");
                }
            }
            catch (Exception ex)
            {
                result.SetError(ErrorCode.EXCEL_PARSER, ex);
            }

            return result;
        }

        /// <summary>
        /// Builds one article per row from 3 to max. Each article gets one field per column up to
        /// the last contiguous label in row 2, minus the columns whose row-1 value is the ignore
        /// key. ColIndex keeps the sheet column, so later writes go back to the same column even
        /// when ignored columns leave gaps.
        /// </summary>
        private List<ArticleViewModel> CreateArticlesWithHiddenFields(int max, XlsFile xls, string xlsPath)
        {
            List<ArticleViewModel> articles = new List<ArticleViewModel>();

            for (int row = articleContentStartRowIndex; row <= max; row++)
            {
                List<ArticleFieldViewModel> fields = new List<ArticleFieldViewModel>();
                // Depends only on the label row, so it gives the same value for every article row.
                int lastCol = GetLastColInRow(xls, articleLabelRowIndex);

                for (int col = 1; col <= lastCol; col++)
                {
                    // Empty cells read as null and become "", so a column with no table-field name
                    // is kept, not ignored.
                    object tableFieldValue = xls.GetCellValue(articleTableFieldIndex, col) ?? "";
                    string tableField = tableFieldValue.ToString().Trim();

                    // For example, if row 1 holds "ignore" in column 3, the fields get ColIndex 1,
                    // 2 and 4.
                    if (!tableField.ToUpper().Equals(ignoreArticleFieldsKey.ToUpper()))
                    {
                        object labelValue = xls.GetCellValue(articleLabelRowIndex, col) ?? "";
                        object contentValue = xls.GetCellValue(row, col) ?? "";
                        string label = labelValue.ToString().Trim();
                        string content = contentValue.ToString().Trim();

                        ArticleFieldViewModel field = new ArticleFieldViewModel()
                        {
                            Model = new ArticleFieldModel()
                            {
                                ColIndex = col,
                                Label = label,
                                TableField = tableField,
                                Editable = true,
                                Content = content
                            }
                        };

                        fields.Add(field);
                    }
                }

                // Scanable is true only for articles from the hidden-row layout.
                ArticleModel model = new ArticleModel() { Fields = fields, ExcelFielPath = xlsPath, Scanable = true };
                ArticleViewModel article = new ArticleViewModel() { Model = model };
                articles.Add(article);
            }

            return articles;
        }

        /// <summary>
        /// Row 1 supplies the labels and each row from 2 to max becomes an article. Every column up
        /// to the last contiguous label is kept, TableField is empty, and Scanable is false.
        /// </summary>
        private List<ArticleViewModel> CreateArticlesWithNoHiddenFields(int max, XlsFile xls, string xlsPath)
        {
            List<ArticleViewModel> articles = new List<ArticleViewModel>();

            for (int row = 2; row <= max; row++)
            {
                List<ArticleFieldViewModel> fields = new List<ArticleFieldViewModel>();
                int lastCol = GetLastColInRow(xls, 1);

                for (int col = 1; col <= lastCol; col++)
                {
                    object labelValue = xls.GetCellValue(1, col) ?? "";
                    object contentValue = xls.GetCellValue(row, col) ?? "";
                    string label = labelValue.ToString().Trim();
                    string content = contentValue.ToString().Trim();

                    ArticleFieldViewModel field = new ArticleFieldViewModel()
                    {
                        Model = new ArticleFieldModel()
                        {
                            ColIndex = col,
                            Label = label,
                            TableField = "",
                            Editable = true,
                            Content = content
                        }
                    };

                    fields.Add(field);
                }

                ArticleModel model = new ArticleModel() { Fields = fields, ExcelFielPath = xlsPath, Scanable = false };
                ArticleViewModel article = new ArticleViewModel() { Model = model };
                articles.Add(article);
            }

            return articles;
        }

        public Task<bool> SaveArticlesToExcelAsync(ObservableCollection<ArticleViewModel> articles, string xlsPath, Stream stream = null)
        {
            return Task.Run(() => SaveArticlesToExcel(articles, xlsPath, stream));
        }

        /// <summary>
        /// Rewrites the whole content block from the collection. The existing article rows are
        /// deleted, one row per article is inserted and filled, and the workbook is saved back to
        /// the stream or path. Returns true only after Save completes.
        /// </summary>
        public bool SaveArticlesToExcel(ObservableCollection<ArticleViewModel> articles, string xlsPath, Stream stream = null)
        {
            lock (locker)
            {
                bool saved = false;

                try
                {
                    XlsFile xls;

                    if (stream != null)
                    {
                        stream.Position = 0;
                        xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(stream) as XlsFile;
                    }
                    else
                    {
                        xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(xlsPath) as XlsFile;
                    }

                    if (xls != null)
                    {
                        xls.ActiveSheet = 1;

                        int labelRow = articleLabelRowIndex;
                        int contentStartRow = articleContentStartRowIndex;

                        // A visible row 1 means labels sit in row 1 and content starts at row 2.
                        if (!xls.GetRowHidden(1))
                        {
                            labelRow = 1;
                            contentStartRow = labelRow + 1;
                        }

                        // Set through the type, so the setting applies to FlexCel workbooks across
                        // the process, not only to this one.
                        ExcelFile.KeepMaxRowsAndColumnsWhenUpdating = false;

                        int lastRow = GetLastRowInCol(xls, 1);

                        // Only when rows exist below the labels. For example, with labelRow 2 and
                        // lastRow 7, rows 3–7 are removed across columns 1 to the last label
                        // column.
                        if (lastRow > labelRow)
                        {
                            TXlsCellRange contentRange = new TXlsCellRange(contentStartRow, 1, lastRow, GetLastColInRow(xls, labelRow));
                            xls.DeleteRange(contentRange, TFlxInsertMode.ShiftRangeDown);
                        }

                        int row = contentStartRow;

                        foreach (ArticleViewModel article in articles)
                        {
                            // A new row is inserted at the write position before filling it, so
                            // nothing below is overwritten.
                            TXlsCellRange rowRange = new TXlsCellRange(row, 1, row, article.Fields.Count);
                            xls.InsertAndCopyRange(rowRange, row, 1, 1, TFlxInsertMode.ShiftRangeDown);

                            foreach (ArticleFieldViewModel field in article.Fields)
                            {
                                // Each value goes to the field's own ColIndex, so columns left out
                                // on reading are not written.
                                xls.SetCellValue(row, field.Model.ColIndex, field.Content);
                            }

                            row++;
                        }

                        if (stream != null)
                        {
                            // Truncating first keeps bytes of a longer previous file from trailing
                            // the new one; rewinding leaves the stream ready for the caller to
                            // read.
                            stream.SetLength(0);
                            xls.Save(stream);
                            stream.Position = 0;
                        }
                        else
                        {
                            xls.Save(xlsPath);
                        }

                        saved = true;

                        xls.DisposeIfDisposable();
                        xls = null;
                    }
                    else
                    {
                        // The method then returns false.
                        taskResult.SetError(ErrorCode.EXCEL_PARSER, "Excel nicht vorhanden - ExcelParser, Methode: GetXlsFile", "");
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.EXCEL_PARSER, ex);
                }

                TaskResultHandling();

                return saved;
            }
        }

        public Task<ArticleModel> CreateLabelArticleModelFromExcelAsync(string xlsPath, Pl pl, Stream stream = null)
        {
            return Task.Run(() => CreateLabelArticleModelFromExcel(xlsPath, pl, stream));
        }

        /// <summary>
        /// Builds a template article holding labels but no content: one field per column up to the
        /// last contiguous label. In the hidden layout, columns marked with the ignore key are
        /// skipped. Returns null if the workbook is missing or reading throws.
        /// </summary>
        public ArticleModel CreateLabelArticleModelFromExcel(string xlsPath, Pl pl, Stream stream = null)
        {
            lock (locker)
            {
                ArticleModel model = null;

                try
                {
                    XlsFile xls;

                    if (stream != null)
                    {
                        stream.Position = 0;
                        xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(stream) as XlsFile;
                    }
                    else
                    {
                        xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(xlsPath) as XlsFile;
                    }

                    if (xls != null)
                    {
                        xls.ActiveSheet = 1;

                        List<ArticleFieldViewModel> fields = new List<ArticleFieldViewModel>();
                        int labelRow = articleLabelRowIndex;
                        // Decides both the label row and the Scanable flag of the returned model.
                        bool hasHiddenFields = xls.GetRowHidden(1);

                        if (!hasHiddenFields)
                        {
                            labelRow = 1;
                        }

                        int lastCol = GetLastColInRow(xls, labelRow);
                        object labelValue;
                        string label;

                        if (hasHiddenFields)
                        {
                            for (int col = 1; col <= lastCol; col++)
                            {
                                object tableFieldValue = xls.GetCellValue(articleTableFieldIndex, col) ?? "";
                                string tableField = tableFieldValue.ToString().Trim();

                                if (!tableField.ToUpper().Equals(ignoreArticleFieldsKey.ToUpper()))
                                {
                                    labelValue = xls.GetCellValue(labelRow, col) ?? "";
                                    label = labelValue.ToString().Trim();

                                    ArticleFieldViewModel field = new ArticleFieldViewModel()
                                    {
                                        Model = new ArticleFieldModel()
                                        {
                                            ColIndex = col,
                                            Label = label,
                                            TableField = tableField,
                                            Editable = true
                                        }
                                    };

                                    fields.Add(field);
                                }
                            }
                        }
                        else
                        {
                            // In the visible layout TableField is not assigned and every label
                            // column becomes a field.
                            for (int col = 1; col <= lastCol; col++)
                            {
                                labelValue = xls.GetCellValue(labelRow, col) ?? "";
                                label = labelValue.ToString().Trim();

                                ArticleFieldViewModel field = new ArticleFieldViewModel()
                                {
                                    Model = new ArticleFieldModel()
                                    {
                                        ColIndex = col,
                                        Label = label,
                                        Editable = true
                                    }
                                };

                                fields.Add(field);
                            }
                        }

                        model = new ArticleModel() { ExcelFielPath = xlsPath, Fields = fields, Scanable = hasHiddenFields };

                        xls.DisposeIfDisposable();
                        xls = null;
                    }
                    else
                    {
                        taskResult.SetError(ErrorCode.EXCEL_PARSER, "Excel nicht vorhanden - ExcelParser, Methode: CreateLabelArticleModelFromExcel", "");
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.EXCEL_PARSER, ex);
                }

                TaskResultHandling();

                return model;
            }
        }

        /// <summary>
        /// Appends one article after the last contiguous row in column 1 and saves. Unlike the save
        /// and label-model methods, it does not take the lock. A null workbook leaves the result
        /// false and records no error.
        /// </summary>
        public bool AddArticleToExcel(ArticleViewModel article, string xlsPath, Stream stream = null)
        {
            Trace.Info("Füge Artikel hinzu");

            bool added = false;

            try
            {
                XlsFile xls;

                if (stream != null)
                {
                    stream.Position = 0;
                    xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(stream) as XlsFile;
                }
                else
                {
                    xls = Mvx.IoCProvider.Resolve<IExcelLoaderService>().GetXlsFile(xlsPath) as XlsFile;
                }

                if (xls != null)
                {
                    xls.ActiveSheet = 1;

                    int row;

                    if (xls.GetRowHidden(1))
                    {
                        // Counting starts below row 1, so an empty column-1 cell in the hidden row
                        // does not end the scan early. For example, with articles in rows 3–7 the
                        // last row is 7 and the new article goes into row 8.
                        row = GetLastRowInCol(xls, 1, 1) + 1;
                    }
                    else
                    {
                        // In the visible layout row 1 holds a label, so counting from row 1 finds
                        // the last article directly.
                        row = GetLastRowInCol(xls, 1, 0) + 1;
                    }

                    TXlsCellRange rowRange = new TXlsCellRange(row, 1, row, article.Fields.Count);
                    xls.InsertAndCopyRange(rowRange, row, 1, 1, TFlxInsertMode.ShiftRangeDown);

                    foreach (ArticleFieldViewModel field in article.Fields)
                    {
                        xls.SetCellValue(row, field.Model.ColIndex, field.Content);
                    }

                    added = true;

                    if (stream != null)
                    {
                        stream.SetLength(0);
                        xls.Save(stream);
                        stream.Position = 0;
                    }
                    else
                    {
                        xls.Save(xlsPath);
                    }

                    xls.DisposeIfDisposable();
                    xls = null;
                }
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.EXCEL_PARSER, ex);
            }

            TaskResultHandling();

            return added;
        }

        public Task<bool> AddArticleToExcelAsync(ArticleViewModel article, string xlsPath, Stream stream = null)
        {
            return Task.Run(() => AddArticleToExcel(article, xlsPath, stream));
        }

        /// <summary>
        /// Steps down from the row after startRowIndex until the first empty cell and returns the
        /// row above it. For example, with start 0 and values in rows 1–4, rows 1..5 are checked
        /// and 4 is returned. If the first checked cell is empty, startRowIndex itself is returned,
        /// and any gap ends the count.
        /// </summary>
        private int GetLastRowInCol(XlsFile xls, int colIndex, int startRowIndex = 0)
        {
            int row = startRowIndex;

            do
            {
                row++;
            }
            while (xls.GetCellValue(row, colIndex) != null);

            return row - 1;
        }

        /// <summary>
        /// Same scan across a row from column 1. It returns 0 when column 1 is empty, and then the
        /// callers' column loops do not run.
        /// </summary>
        private int GetLastColInRow(XlsFile xls, int rowIndex)
        {
            int col = 0;

            do
            {
                col++;
            }
            while (xls.GetCellValue(rowIndex, col) != null);

            return col - 1;
        }
    }
}
