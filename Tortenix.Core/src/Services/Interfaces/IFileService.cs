/*
 * Wraps the app's file system: named directory paths, per-user database and backup paths, reading,
 * writing, copying, deleting and zipping files, and a crash marker file.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tortenix.Core.Services.Interfaces
{
    public interface IFileService
    {
        string LocalizationDirectoryPath { get; }
        string ArticleDirectoryPath { get; }
        string LoggingDirectoryPath { get; }
        string ReportDirectory { get; }
        string UserDirectoryPath { get; }
        string SyncDirectoryPath { get; }
        string ExcelDirectoryPath { get; }
        string RootDirectoryPath { get; }
        string ChechklistZipDirectory { get; }
        string LogsZipDirectory { get; }

        string GetCultureDirectory(string cultureKey);
        string GetCurrentUserDirectoryPath(int userId);
        string GetCurrentUserTortenixDatabasePath(int userId);
        string GetCurrentUserBackupTortenixDatabasePath(int userId);
        /// <summary>
        /// The two WriteFile overloads differ only in content type, byte[] or string. In both,
        /// replace defaults to true and getStream to false, and both return a WriteFileReturn.
        /// </summary>
        WriteFileReturn WriteFile(Byte[] content, string fileName, string directoryPath, bool replace = true, bool getStream = false);
        WriteFileReturn WriteFile(string content, string filename, string filePath, bool replace = true, bool getStream = false);
        /// <summary>
        /// Returns a string rather than a bool, so callers work with the returned value, not a
        /// true/false answer.
        /// </summary>
        string DoesFileExist(string fileDirectory, string fileName);
        void DeleteFile(string fileName, string directoryPath);
        /// <summary>
        /// Both DeleteFile overloads take strings; the number of arguments chooses between one full
        /// path and a name plus a directory.
        /// </summary>
        void DeleteFile(string filePaht);
        System.IO.Stream GetFileStream(string path);
        Task<string> GetFileContentAsync(string filePath);
        string GetFileContent(string filePath);
        void CopyFile(string sourceFile, string destinationFile);
        void SaveText(string fileDirectory, string filename, string text);
        string LoadText(string fileDirectory, string filename);
        /// <summary>
        /// Takes the zip's directory and name, a source directory and the list of files, and
        /// returns a bool.
        /// </summary>
        bool CreateZipFile(string fileDirectory, string filename, string filesDirectory, List<string >fileList);

        List<string> GetFilesOfDirectory(string directory, string extensionFilter = "");

        void CreateCrashFile();

        bool CheckCrashFile();

        void DeleteCheckTxt();

    }
}
