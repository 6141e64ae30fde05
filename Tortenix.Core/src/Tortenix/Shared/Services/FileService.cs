/*
 * Manages the app's on-disk layout under a "Tortenix" folder in the user's Documents directory,
 * and wraps file reads, writes, copies, deletes, zipping and a crash-marker file. The constructor
 * builds and creates the fixed subfolders, while per-user, per-culture and zip-staging folders are
 * created lazily when first asked for. Most read/write/delete calls serialize on one shared lock
 * object. Failures are recorded in a shared TaskResult field and handed to the IExceptionHandler
 * resolved from the MvvmCross container, which then replaces the field with a fresh result.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Rebex.IO.Compression;
using System.Linq;
using Tortenix.Core.ApplicationObjects;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Services;
using Tortenix.Core.Services.Interfaces;
using MvvmCross;

namespace Tortenix.Shared.Services
{
    public class FileService : IFileService
    {

        public FileService()
        {
            // DoNotVerify returns the Documents path even if that folder does not exist yet, so
            // the following CreateDirectory calls build the whole chain.
            RootDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "Tortenix");
            if (!Directory.Exists(RootDirectoryPath))
            {
                Directory.CreateDirectory(RootDirectoryPath);
            }
            UserDirectoryPath = Path.Combine(RootDirectoryPath, "Users");
            if (!Directory.Exists(UserDirectoryPath))
            {
                Directory.CreateDirectory(UserDirectoryPath);
            }
            SyncDirectoryPath = Path.Combine(RootDirectoryPath, "TempSyncData"); ;
            if (!Directory.Exists(SyncDirectoryPath))
            {
                Directory.CreateDirectory(SyncDirectoryPath);
            }
            ExcelDirectoryPath = Path.Combine(RootDirectoryPath, "Excel");
            if (!Directory.Exists(ExcelDirectoryPath))
            {
                Directory.CreateDirectory(ExcelDirectoryPath);
            }
            LocalizationDirectoryPath = Path.Combine(RootDirectoryPath, "Text");
            if (!Directory.Exists(LocalizationDirectoryPath))
            {
                Directory.CreateDirectory(LocalizationDirectoryPath);
            }
            LoggingDirectoryPath = Path.Combine(RootDirectoryPath, "Logs");
            if (!Directory.Exists(LoggingDirectoryPath))
            {
                Directory.CreateDirectory(LoggingDirectoryPath);
            }
            ArticleDirectoryPath = Path.Combine(RootDirectoryPath, "Article");
            if (!Directory.Exists(ArticleDirectoryPath))
            {
                Directory.CreateDirectory(ArticleDirectoryPath);
            }
            ReportDirectory = Path.Combine(RootDirectoryPath, "Report");
            if (!Directory.Exists(ReportDirectory))
            {
                Directory.CreateDirectory(ReportDirectory);
            }

        }
        public string RootDirectoryPath { get; }

        public string RootDirectoryPathAndroidOld { get; }

        public string RootDirectoryPathAndroidNew { get; }

        public string LocalizationDirectoryPath { get; }

        public string LoggingDirectoryPath { get; }

        public string UserDirectoryPath { get; }

        public string SyncDirectoryPath { get; }

        public string ExcelDirectoryPath { get; }

        public string ArticleDirectoryPath { get; }

        private string chechklistZipDirectory;
        /// <summary>
        /// The path is recomputed and the folder created on every read, so it reappears if
        /// something deletes it between uses.
        /// </summary>
        public string ChechklistZipDirectory
        {
            get
            {
                chechklistZipDirectory = Path.Combine(SyncDirectoryPath, "Chechklists");
                if (!Directory.Exists(chechklistZipDirectory))
                {
                    Directory.CreateDirectory(chechklistZipDirectory);
                }
                return chechklistZipDirectory;
            }
        }
        private string logsZipDirectory;
        /// <summary>
        /// Shares the TempSyncData parent with ChechklistZipDirectory and is likewise recreated on
        /// each access.
        /// </summary>
        public string LogsZipDirectory
        {
            get
            {
                logsZipDirectory = Path.Combine(SyncDirectoryPath, "Logs");
                if (!Directory.Exists(logsZipDirectory))
                {
                    Directory.CreateDirectory(logsZipDirectory);
                }
                return logsZipDirectory;
            }
        }

        /// <summary>
        /// Unlike the other paths, this one has a setter, so a caller can point it elsewhere after
        /// the constructor has created the default Report folder.
        /// </summary>
        public string ReportDirectory { get; set; }

        /// <summary>
        /// Each user gets a folder named by the numeric id, e.g. userId 42 gives Tortenix/Users/42,
        /// created on first request.
        /// </summary>
        public string GetCurrentUserDirectoryPath(int userId)
        {
            var userDir = Path.Combine(UserDirectoryPath, userId.ToString());
            if (!Directory.Exists(userDir))
            {
                Directory.CreateDirectory(userDir);
            }
            return userDir;
        }

        public string GetCultureDirectory(string cultureKey)
        {
            var cultureDir = Path.Combine(LocalizationDirectoryPath, cultureKey);
            if (!Directory.Exists(cultureDir))
            {
                Directory.CreateDirectory(cultureDir);
            }
            return cultureDir;
        }

        /// <summary>
        /// Calling this has the side effect of creating the user folder, so the returned database
        /// path always has an existing parent directory.
        /// </summary>
        public string GetCurrentUserTortenixDatabasePath(int userId)
        {
            return Path.Combine(GetCurrentUserDirectoryPath(userId), "TortenixMobile.db");
        }
        public string GetCurrentUserBackupTortenixDatabasePath(int userId)
        {
            return Path.Combine(GetCurrentUserDirectoryPath(userId), "TortenixMobile_Backup.db");
        }
        /// <summary>
        /// Shared by the write, stream, delete, read and copy methods so that they do not touch
        /// files at the same time within this instance.
        /// </summary>
        private readonly Object locker = new Object();
        /// <summary>
        /// Returns null when the directory is missing. A new file is created with CreateNew, while
        /// an existing one is truncated and rewritten only when replace is true. Otherwise FilePath
        /// is set but FileStream stays null and nothing is written. Content is encoded as UTF-8.
        /// </summary>
        public WriteFileReturn WriteFile(string content, string fileName, string directoryPath, bool replace = true, bool getStream = false)
        {
            lock (locker)
            {
                if (!Directory.Exists(directoryPath)) return null;
                var returnValue = new WriteFileReturn();
                returnValue.FilePath = Path.Combine(directoryPath, fileName);
                if (!File.Exists(returnValue.FilePath))
                {
                    returnValue.FileStream = File.Open(returnValue.FilePath, FileMode.CreateNew);
                    byte[] filecontent = Encoding.UTF8.GetBytes(content);
                    returnValue.FileStream.Write(filecontent, 0, filecontent.Length);
                }
                else if (replace)
                {
                    returnValue.FileStream = File.Open(returnValue.FilePath, FileMode.Create);
                    byte[] filecontent = Encoding.UTF8.GetBytes(content);
                    returnValue.FileStream.Write(filecontent, 0, filecontent.Length);
                }

                // With getStream the stream is returned still open and positioned after the
                // written bytes, so the caller must dispose it. Otherwise it is closed here and
                // cleared.
                if (getStream)
                    return returnValue;
                returnValue.FileStream?.Dispose();
                returnValue.FileStream = null;
                return returnValue;
            }
        }

        /// <summary>
        /// Same create/replace/stream rules as the string overload, but the bytes are written
        /// unchanged.
        /// </summary>
        public WriteFileReturn WriteFile(byte[] content, string fileName, string directoryPath, bool replace = true, bool getStream = false)
        {
            lock (locker)
            {
                if (!Directory.Exists(directoryPath)) return null;

                var returnValue = new WriteFileReturn();
                returnValue.FilePath = Path.Combine(directoryPath, fileName);
                if (!File.Exists(returnValue.FilePath))
                {
                    returnValue.FileStream = File.Open(returnValue.FilePath, FileMode.CreateNew);
                    returnValue.FileStream.Write(content, 0, content.Length);
                }
                else if (replace)
                {
                    returnValue.FileStream = File.Open(returnValue.FilePath, FileMode.Create);
                    returnValue.FileStream.Write(content, 0, content.Length);
                }

                if (getStream)
                    return returnValue;
                returnValue.FileStream?.Dispose();
                returnValue.FileStream = null;
                return returnValue;
            }
        }
        /// <summary>
        /// Opens for read and write. If the first attempt throws, it waits 800 ms and tries once
        /// more. If that also fails, the error is recorded and null is returned.
        /// </summary>
        public Stream GetFileStream(string path)
        {
            lock (locker)
            {
                FileStream result = null;
                try
                {
                    result = File.Open(path, FileMode.Open, FileAccess.ReadWrite);
                }
                catch (Exception)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(800);
                        result = File.Open(path, FileMode.Open, FileAccess.ReadWrite);
                    }
                    catch (Exception error)
                    {
                        taskResult.SetError(ErrorCode.OTHER_ERROR, "Excel konnte nicht geöffnet werden" + path + "\n" + error);
                    }
                }
                // Runs on both success and failure, passing whatever taskResult holds at that
                // point to the exception handler.
                TaskResultHandling();
                return result;
            }
        }

        /// <summary>
        /// A missing file is silently ignored, so deleting twice is harmless.
        /// </summary>
        public void DeleteFile(string fileName, string directoryPath)
        {
            lock (locker)
            {
                var path = Path.Combine(directoryPath, fileName);
                if (File.Exists(path))
                {
                    { File.Delete(path); }
                }
            }
        }

        public void DeleteFile(string filePath)
        {
            lock (locker)
            {
                if (File.Exists(filePath))
                {
                    { File.Delete(filePath); }
                }
            }
        }

        /// <summary>
        /// Returns the combined path when the file exists and null otherwise, so callers can use it
        /// both as a check and as a lookup.
        /// </summary>
        public string DoesFileExist(string fileDirectory, string fileName)
        {
            var path = Path.Combine(fileDirectory, fileName);
            if (!File.Exists(path))
            {
                path = null;
            }
            return path;
        }

        /// <summary>
        /// Returns null for a missing file, unlike LoadText, which returns an empty string.
        /// </summary>
        public string GetFileContent(string filePath)
        {
            lock (locker)
            {
                string content = null;
                if (File.Exists(filePath))
                {
                    using (var reader = new StreamReader(filePath))
                    {
                        content = reader.ReadToEnd();
                        reader.Close();
                        reader.Dispose();
                    }
                }
                return content;
            }
        }

        public async Task<string> GetFileContentAsync(string filePath)
        {
            string content = null;
            // The read runs on a thread-pool thread, and the lock is taken inside it so the
            // awaiting caller's thread is not blocked.
            await Task.Run(() =>
            {
                lock (locker)
                {
                    if (File.Exists(filePath))
                    {
                        using (var reader = new StreamReader(filePath))
                        {
                            content = reader.ReadToEnd();
                            reader.Close();
                            reader.Dispose();
                        }
                    }
                }
            });
            return content;
        }

        /// <summary>
        /// File.Copy without an overwrite flag throws if the destination exists, and that exception
        /// is recorded as an error rather than propagated.
        /// </summary>
        public void CopyFile(string sourceFile, string destinationFile)
        {
            lock (locker)
            {
                try
                {
                    File.Copy(sourceFile, destinationFile);
                }
                catch (Exception error)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, error, "Datei konnte nicht kopiert werden " + sourceFile);
                }
                TaskResultHandling();
            }
        }

        /// <summary>
        /// Appends rather than overwrites, creating the directory and the file when needed, so
        /// repeated calls build up the file.
        /// </summary>
        public void SaveText(string fileDirectory, string filename, string text)
        {
            try
            {
                if (!Directory.Exists(fileDirectory))
                {
                    Directory.CreateDirectory(fileDirectory);
                }
                File.AppendAllText(Path.Combine(fileDirectory, filename), text, Encoding.UTF8);
            }
            catch (Exception error)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, error, "Text konnte nicht in Datei geschreiben werden " + filename);
            }
            TaskResultHandling();
        }

        /// <summary>
        /// Both a missing file and a read failure yield an empty string. Only the failure path
        /// reports an error.
        /// </summary>
        public string LoadText(string fileDirectory, string filename)
        {
            try
            {
                var filePath = Path.Combine(fileDirectory, filename);
                return File.Exists(filePath) ? File.ReadAllText(filePath) : "";
            }
            catch (Exception error)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, error, "Text konnte nicht aus Datei gelesen werden " + filename);
                TaskResultHandling();
                return "";
            }
        }


        /// <summary>
        /// Directory.GetFiles returns full paths. The filter is a plain, case-sensitive EndsWith,
        /// so ".txt" matches "a.txt" but not "a.TXT". An empty filter returns every file.
        /// </summary>
        public List<string> GetFilesOfDirectory(string directory, string extensionFilter = "")
        {
            try
            {
                var filesFiltered = Directory.GetFiles(directory);
                return !string.IsNullOrEmpty(extensionFilter) ? filesFiltered.Where(r => r.EndsWith(extensionFilter)).ToList() : filesFiltered.ToList();
            }
            catch (Exception error)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, error, "Verzeichnis konnte nicht ausgelesen werden " + directory);
                TaskResultHandling();
                return new List<string>();
            }
        }

        public bool CreateZipFile(string fileDirectory, string filename, string filesDirectory, List<string> fileList)
        {
            try
            {
                //Pfad zu der neue ZIP Datei  wo die Datei liegen soll.
                var path = Path.Combine(fileDirectory, filename);

                //ZIP Datei erzeugen für die Debug Dateien
                if (File.Exists(path))
                    DeleteFile(path);


                // Any existing archive at this path was removed just before, so the archive starts
                // from an empty file.
                ZipArchive zipArchive = new ZipArchive(path);

                foreach (var item in fileList)
                {
                    // Each entry is stored in the archive under its bare name from fileList, not
                    // the full source path.
                    var file = Path.Combine(filesDirectory, item);// die Datei
                    FileStream fStream = File.Open(file, FileMode.Open);
                    if (fStream.Name == filename) continue;
                    if (File.Exists(file))
                        zipArchive.AddFile(fStream, item);
                    // Each source stream is closed right after being added, before the archive is
                    // saved.
                    fStream.Close();
                }

                zipArchive.Save();
                zipArchive.Close();
                return true;
            }
            catch (Exception error)
            {
                // Any exception, including a missing source file, aborts the whole archive and
                // returns false.
                taskResult.SetError(ErrorCode.OTHER_ERROR, error, "Zip-Archiv konnte nicht erstellt werden " + Path.Combine(fileDirectory, filename));
                TaskResultHandling();
                return false;
            }

        }

        /// <summary>
        /// Marker file in the root folder. CreateCrashFile, CheckCrashFile and DeleteCheckTxt all
        /// build the same path, so the marker's presence is the only state they share.
        /// </summary>
        public void CreateCrashFile()
        {
            try
            {
                string txtPath = Path.Combine(RootDirectoryPath, "isCrash.txt");
                if (!File.Exists(txtPath))
                {
                    File.Create(txtPath).Dispose();
                }
            }
            catch (Exception error)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, error, "isCrash.txt konnte nicht erstellt werden " + Path.Combine(RootDirectoryPath, "isCrash.txt"));
                TaskResultHandling();
            }
        }

        public bool CheckCrashFile()
        {
            try
            {

                string txtPath = Path.Combine(RootDirectoryPath, "isCrash.txt");
                // Reports only whether the marker exists. The file has no content to read.
                return (File.Exists(txtPath)) ? true : false;

            }
            catch (Exception error)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, error);
                TaskResultHandling();
                return false;
            }
        }

        public void DeleteCheckTxt()
        {
            try
            {

                string txtPath = Path.Combine(RootDirectoryPath, "isCrash.txt");
                if (File.Exists(txtPath))
                {
                    File.Delete(txtPath);
                }

            }
            catch (Exception error)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, error, "isCrash.txt konnte nicht gelöscht werden " + Path.Combine(RootDirectoryPath, "isCrash.txt"));
                TaskResultHandling();
            }
        }

        /// <summary>
        /// Collects the error of the current operation until TaskResultHandling hands it off. It is
        /// not under the lock, so it is shared by every caller of this instance.
        /// </summary>
        private TaskResult<bool> taskResult = new TaskResult<bool>();

        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true,
            bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            // The handler is resolved from the MvvmCross IoC container on every call rather than
            // stored, so it must be registered before any file operation reports a result.
            Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult,
                printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            // Resetting here keeps one operation's error from being reported again by the next
            // call.
            taskResult = new TaskResult<bool>();
            return;
        }
    }
}
