/*
 * Loads Excel workbooks through FlexCel and keeps the bundled caption defaults workbook in the
 * app's excel folder up to date. The default workbook is copied out of the app assets on first
 * use, and CheckFileVersion replaces it when the asset carries a higher number in a fixed version
 * cell. Parse errors from opening other files are recorded in a shared TaskResult, which is handed
 * to the registered IExceptionHandler after each load.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Provider;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Java.IO;
using Tortenix.Core;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Services;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using MvvmCross;
using Java.Util;

namespace Tortenix.Droid.Services
{

  public sealed class ExcelLoaderService : IExcelLoaderService
  {
	private string excelDirectoryPath;
	private const int excelDateColum = 5;
	private const int excelDateRow = 2;
	/// <summary>
	/// Row 2, column 6 of the workbook holds the version number that CheckFileVersion compares.
	/// </summary>
	private const int versionColumn = 6;
	private const int versionRow = 2;
	/// <summary>
	/// Passes the collected result to the exception handler and then replaces it, so an error is
	/// not reported again by the next call.
	/// </summary>
	private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
	{
	  Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
	  taskResult = new TaskResult<bool>();
	}
	private TaskResult<bool> taskResult = new TaskResult<bool>();

	public ExcelLoaderService()
	{
	  var fileService = Mvx.IoCProvider.Resolve<IFileService>();
	  excelDirectoryPath = fileService.ExcelDirectoryPath;
	}

	public object GetDefaultCaptionsExcel()
	{
	  string fileName = System.IO.Path.Combine(excelDirectoryPath, "UICaption_Defaults.xlsx");

	  // On first use the folder and any missing parents are created before the asset is copied
	  // into it.
	  if (!System.IO.File.Exists(fileName))
	  {
		Java.IO.File file = new Java.IO.File(excelDirectoryPath);
		file.Mkdirs();
		CopyAssetToExcelFolder("UICaption_Defaults.xlsx");
	  }

	  XlsFile defaultFile = new XlsFile(fileName);
	  return defaultFile;
	}
	public object GetXlsFile(string filePath)
	{
	  XlsFile file = null;

	  if (System.IO.File.Exists(filePath))
	  {
		try
		{
		  file = new XlsFile(filePath, true);
		}
		catch (Exception ex)
		{
		  // The error is stored instead of thrown, so the caller gets null and the handler shows a
		  // message.
		  taskResult.SetError(ErrorCode.EXCEL_PARSER, ex);
		}
	  }

	  // This also runs when the file does not exist; null is then returned with no error recorded.
	  TaskResultHandling(false, true);

	  return file;
	}
	public object GetXlsFile(Stream stream)
	{
	  XlsFile file = null;

	  // Only a stream whose exact type is FileStream is read; any other stream, such as a
	  // MemoryStream, returns null with no error recorded.
	  if (stream != null && stream.GetType() == typeof(FileStream))
	  {
		try
		{
		  file = new XlsFile(stream, true);
		}
		catch (Exception ex)
		{
		  taskResult.SetError(ErrorCode.EXCEL_PARSER, ex);
		}
	  }

	  TaskResultHandling(false, true);
	  return file;
	}

	private void CopyAssetToExcelFolder(string fileName)
	{
	  using (Stream streamAssetFile = Android.App.Application.Context.Assets.Open(fileName))
	  using (Stream outputStream = System.IO.File.Create(System.IO.Path.Combine(excelDirectoryPath, fileName)))
		streamAssetFile.CopyTo(outputStream);
	}

	public bool CheckFileVersion()
	{
	  bool updateComplete = false;
	  string androidFileName = "UICaption_Defaults.xlsx";

	  string pathAndroidFile = System.IO.Path.Combine(excelDirectoryPath, androidFileName);
	  string tempAndroidFile = System.IO.Path.Combine(excelDirectoryPath, androidFileName + "_temp");

	  // The bundled asset is copied to a _temp file on every call so that its version cell can be
	  // opened by path and compared.
	  using (Stream streamAssetFile = Android.App.Application.Context.Assets.Open(androidFileName))
	  using (Stream outputStream = System.IO.File.Create(tempAndroidFile))
	  {
		streamAssetFile.CopyTo(outputStream);
	  }

	  // If the default workbook has not been copied out yet, nothing is compared and false is
	  // returned.
	  if (System.IO.File.Exists(pathAndroidFile) && System.IO.File.Exists(tempAndroidFile))
	  {
		XlsFile xlsAndroidFile = new XlsFile(pathAndroidFile);
		XlsFile xlsAndroidFileTemp = new XlsFile(tempAndroidFile);

		int androidDateTemp;
		int androidDate;

		// TryParse leaves 0 for an empty or non-numeric cell; e.g. installed 3 and bundled 4
		// replaces the file, while an equal or lower bundled number keeps it.
		Int32.TryParse(xlsAndroidFile.GetCellValue(versionRow, versionColumn)?.ToString(), out androidDate);
		Int32.TryParse(xlsAndroidFileTemp.GetCellValue(versionRow, versionColumn)?.ToString(), out androidDateTemp);

		if (androidDateTemp > androidDate)
		{
		  // The old file is deleted first because File.Copy without overwrite throws when the
		  // target already exists.
		  System.IO.File.Delete(pathAndroidFile);
		  System.IO.File.Copy(tempAndroidFile, pathAndroidFile);
		  System.IO.File.Delete(tempAndroidFile);
		  updateComplete = true;
		  Trace.Info("Excel geupdatet");
		}
	  }

	  return updateComplete;
	}
  }
}
