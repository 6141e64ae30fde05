namespace Tortenix.Shared.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Android.OS;
    using Core.ApplicationObjects;
    using Core.Services;
    using Core.Services.Interfaces;
    using Core.Utils.Enums;
    using MvvmCross;
    using Rebex.IO.Compression;

    /// <summary>
    /// Service file.
    /// </summary>
    public class FileService : IFileService
    {
        /// <summary>
        /// The task result.
        /// </summary>
        private TaskResult<bool> taskResult = new TaskResult<bool>();

        /// <summary>
        /// Task results handling.
        /// </summary>
        /// <param name="printException">Bool var</param>
        /// <param name="showMessgeBox">Bool var</param>
        /// <param name="confirm">Conformation answer</param>
        /// <param name="okClicked">Delegate Action</param>
        /// <param name="cancelClicked">Delegate Action</param>
        /// <param name="rethrowException">Bool check</param>
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, System.Action okClicked = null, System.Action cancelClicked = null, bool rethrowException = false)
        {
            // The handler receives the shared result object and then it is replaced, so each
            // handled error is reported once. This field is shared by all methods and is read and
            // replaced outside the lock in several of them, so two threads hitting errors at once
            // can merge or drop results.
            Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(this.taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            this.taskResult = new TaskResult<bool>();
        }

        /// <summary>
        /// The root directory path.
        /// </summary>
        /// <returns>Root directory path.</returns>
        public string RootDirectoryPath { get; }

        /// <summary>
        /// Gets the root Android old directory path.
        /// </summary>
        /// <returns>Root Android old directory path.</returns>
        public string RootDirectoryPathAndroidOld { get; }

        /// <summary>
        /// Gets the root Android New directory path.
        /// </summary>
        /// <returns>Root Android New directory path.</returns>
        public string RootDirectoryPathAndroidNew { get; }

        /// <summary>
        /// Gets the localization directory path.
        /// </summary>
        /// <returns>The directory path.</returns>
        public string LocalizationDirectoryPath { get; }

        /// <summary>
        /// Gets the logging directory path.
        /// </summary>
        /// <returns>The directory path.</returns>
        public string LoggingDirectoryPath { get; }

        /// <summary>
        /// Gets the user directory path.
        /// </summary>
        /// <returns>The directory path.</returns>
        public string UserDirectoryPath { get; }

        /// <summary>
        /// Gets the sync directory path.
        /// </summary>
        /// <returns>The directory path.</returns>
        public string SyncDirectoryPath { get; }

        /// <summary>
        /// Gets the excel directory path.
        /// </summary>
        /// <returns>The directory path.</returns>
        public string ExcelDirectoryPath { get; }

        /// <summary>
        /// Gets the article directory path.
        /// </summary>
        /// <returns>The directory path.</returns>
        public string ArticleDirectoryPath { get; }

        /// <summary>
        /// Locker object for critical section, so that no concurrent file access occurs.
        /// </summary>
        private readonly object locker = new object();

        private string chechklistZipDirectory;

        /// <summary>
        /// Gets the sub directory path for zipped checklists ready to be synced.
        /// </summary>
        /// <value>
        /// The checklist zip directory.
        /// </value>
        /// <returns>The directory path.</returns>
        public string ChechklistZipDirectory
        {
            get
            {
                // Recomputed and checked on every read, so the folder is recreated if it was
                // deleted while the app runs; callers can use the returned path without checking
                // it.
                this.chechklistZipDirectory = Path.Combine(this.SyncDirectoryPath, "Chechklists");
                if (!Directory.Exists(this.chechklistZipDirectory))
                {
                    Directory.CreateDirectory(this.chechklistZipDirectory);
                }
                return this.chechklistZipDirectory;
            }
        }

        private string logsZipDirectory;

        /// <summary>
        /// Gets the sub directory path for zipped logs ready to be synced.
        /// </summary>
        /// <value>
        /// The logs zip directory.
        /// </value>
        /// <returns>The directory path.</returns>
        public string LogsZipDirectory
        {
            get
            {
                // Same pattern as the checklist folder: the folder is ensured on each access.
                this.logsZipDirectory = Path.Combine(this.SyncDirectoryPath, "Logs");
                if (!Directory.Exists(this.logsZipDirectory))
                {
                    Directory.CreateDirectory(this.logsZipDirectory);
                }
                return this.logsZipDirectory;
            }
        }

        /// <summary>
        /// the record of report for the specific device.
        /// </summary>
        /// <value></value>
        public string ReportDirectory { get; set; }

        /// <summary>
        /// Constructor sets up directories.
        /// </summary>
        public FileService()
        {
            this.RootDirectoryPath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                "Tortenix");

            // Overwrites the value set just above, so the root always lives under the MyDocuments
            // folder; the Personal-based path is never used. Every other folder is built from this
            // root, so it must be set first.
            this.RootDirectoryPath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "Tortenix");

            if (!Directory.Exists(this.RootDirectoryPath))
            {
                Directory.CreateDirectory(this.RootDirectoryPath);
            }

            this.UserDirectoryPath = Path.Combine(this.RootDirectoryPath, "Users");

            if (!Directory.Exists(this.UserDirectoryPath))
            {
                Directory.CreateDirectory(this.UserDirectoryPath);
            }

            this.SyncDirectoryPath = Path.Combine(this.RootDirectoryPath, "TempSyncData");

            if (!Directory.Exists(this.SyncDirectoryPath))
            {
                Directory.CreateDirectory(this.SyncDirectoryPath);
            }

            this.ExcelDirectoryPath = Path.Combine(this.RootDirectoryPath, "Excel");

            if (!Directory.Exists(this.ExcelDirectoryPath))
            {
                Directory.CreateDirectory(this.ExcelDirectoryPath);
            }

            this.LocalizationDirectoryPath = Path.Combine(this.RootDirectoryPath, "Text");

            if (!Directory.Exists(this.LocalizationDirectoryPath))
            {
                Directory.CreateDirectory(this.LocalizationDirectoryPath);
            }

            this.LoggingDirectoryPath = Path.Combine(this.RootDirectoryPath, "Logs");

            if (!Directory.Exists(this.LoggingDirectoryPath))
            {
                Directory.CreateDirectory(this.LoggingDirectoryPath);
            }

            this.ArticleDirectoryPath = Path.Combine(this.RootDirectoryPath, "Article");

            if (!Directory.Exists(this.ArticleDirectoryPath))
            {
                Directory.CreateDirectory(this.ArticleDirectoryPath);
            }

            this.ReportDirectory = string.Empty;
            // The property is public and settable; callers may point it elsewhere after
            // construction, and nothing here creates a folder they set.
            this.ReportDirectory = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "Report");
            // The report folder in public Downloads is only created below API level 23. From 23
            // on, writing there needs a runtime storage permission, so callers must create the
            // folder themselves once it is granted.
            if ((int)Build.VERSION.SdkInt < 23 &&
                !Directory.Exists(this.ReportDirectory))
            {
                Directory.CreateDirectory(this.ReportDirectory);
            }
        }

        /// <summary>
        /// Gets user directory by id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>The full path to the user directory.</returns>
        public string GetCurrentUserDirectoryPath(int userId)
        {
            // Appending the empty string turns the id into text, so user 42 gets "Users/42". A
            // missing folder is created on first request.
            var userDirPath = Path.Combine(this.UserDirectoryPath, userId + string.Empty);

            if (!Directory.Exists(userDirPath))
            {
                Directory.CreateDirectory(userDirPath);
            }

            return userDirPath;
        }

        /// <summary>
        /// Gets the culture directory.
        /// </summary>
        /// <param name="cultureKey">The culture key.</param>
        /// <returns>The directory path.</returns>
        public string GetCultureDirectory(string cultureKey)
        {
            // cultureKey is used as given; a null key makes Path.Combine throw, and an empty one
            // yields the Text folder itself.
            var cultureDirPath = Path.Combine(this.LocalizationDirectoryPath, cultureKey);

            if (!Directory.Exists(cultureDirPath))
            {
                Directory.CreateDirectory(cultureDirPath);
            }

            return cultureDirPath;
        }

        /// <summary>
        /// Gets the current user tortenix database path.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>
        /// The database path.
        /// </returns>
        public string GetCurrentUserTortenixDatabasePath(int userId)
        {
            // Also ensures the user folder exists, so the database layer can create its file there
            // straight away.
            var userDatabasePath = this.GetCurrentUserDirectoryPath(userId);

            return Path.Combine(userDatabasePath, "TortenixMobile.db");
        }

        /// <summary>
        /// Gets the current user tortenix backup database path.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>
        /// The database path.
        /// </returns>
        public string GetCurrentUserBackupTortenixDatabasePath(int userId)
        {
            // The backup sits next to the main database in the same user folder.
            var userDatabasePath = this.GetCurrentUserDirectoryPath(userId);

            return Path.Combine(userDatabasePath, "TortenixMobile_Backup.db");
        }

        /// <summary>
        /// Writes a string into a file (create or replace).
        /// </summary>
        /// <param name="content">String with file content.</param>
        /// <param name="fileName">The filename. If not existing, it is created.</param>
        /// <param name="directoryPath">The file directory.</param>
        /// <param name="replace">true, if to replace an existing file completely.</param>
        /// <param name="getStream">Optional, retrieve the filestream for further actions. Default false.</param>
        /// <returns>The file stream.</returns>
        public WriteFileReturn WriteFile(string content, string fileName, string directoryPath, bool replace = true, bool getStream = false)
        {
            lock (this.locker)
            {
                // A missing folder is not created; the caller receives null rather than a result,
                // so the return value must be checked.
                if (!Directory.Exists(directoryPath))
                {
                    return null;
                }

                // FileStream stays null when the file exists and replace is false; the existing
                // content is then left unchanged and nothing is written.
                var returnData = new WriteFileReturn { FilePath = Path.Combine(directoryPath, fileName) };

                // Create the file if does not exists.
                if (!File.Exists(returnData.FilePath))
                {
                    returnData.FileStream = File.Open(returnData.FilePath, FileMode.Create);
                    var appendText = Encoding.UTF8.GetBytes(content);
                    returnData.FileStream.Write(appendText, 0, appendText.Length);
                }
                else if (replace)
                {
                    // Truncate empties the existing file first, so shorter content leaves no old
                    // bytes behind.
                    returnData.FileStream = File.Open(returnData.FilePath, FileMode.Truncate);
                    var appendText = Encoding.UTF8.GetBytes(content);
                    returnData.FileStream.Write(appendText, 0, appendText.Length);
                }

                // With getStream set, the stream is still open at its end position and the caller
                // owns it and must dispose it.
                if (!getStream)
                {
                    returnData.FileStream?.Dispose();
                    returnData.FileStream = null;
                }

                return returnData;
            }
        }

        /// <summary>
        /// Writes a byte array into a file (create or replace).
        /// </summary>
        /// <param name="content">Byte array with file content.</param>
        /// <param name="fileName">The filename. If not existing, it is created.</param>
        /// <param name="directoryPath">The file directory.</param>
        /// <param name="replace">true, if to replace an existing file completely.</param>
        /// <param name="getStream">Optional, retrieve the filestream for further actions. Default false.</param>
        /// <returns>The file stream.</returns>
        public WriteFileReturn WriteFile(byte[] content, string fileName, string directoryPath, bool replace = true, bool getStream = false)
        {
            lock (this.locker)
            {
                if (!Directory.Exists(directoryPath))
                {
                    return null;
                }

                // Same rules as the string overload: null for a missing folder, and no write when
                // the file exists and replace is false.
                var returnData = new WriteFileReturn { FilePath = Path.Combine(directoryPath, fileName) };

                // Create the file if does not exists.
                if (!File.Exists(returnData.FilePath))
                {
                    returnData.FileStream = File.Open(returnData.FilePath, FileMode.Create);
                    // A null content array throws here, after the file has already been created
                    // empty.
                    returnData.FileStream.Write(content, 0, content.Length);
                }
                else if (replace)
                {
                    returnData.FileStream = File.Open(returnData.FilePath, FileMode.Truncate);
                    returnData.FileStream.Write(content, 0, content.Length);
                }

                if (!getStream)
                {
                    returnData.FileStream?.Dispose();
                    returnData.FileStream = null;
                }

                return returnData;
            }
        }

        /// <summary>
        /// Opens a file and returns it as file stream.
        /// </summary>
        /// <param name="path">Full file path of the file to open.</param>
        /// <returns>the file stream.</returns>
        public Stream GetFileStream(string path)
        {
            lock (this.locker)
            {
                FileStream returnData = null;

                try
                {
                    // Open file in read/write mode.
                    returnData = File.Open(path, FileMode.Open, FileAccess.ReadWrite);
                }
                catch (Exception)
                {
                    try
                    {
                        // One retry after 800 ms, to cover a file briefly held open elsewhere. The
                        // sleep happens inside the lock, so every other file call on this service
                        // waits as well.
                        Thread.Sleep(800);

                        // Open file in read/write mode.
                        returnData = File.Open(path, FileMode.Open, FileAccess.ReadWrite);
                    }
                    catch (Exception ex)
                    {
                        // The message is shown to the user, hence the German text; the path and
                        // exception are appended for diagnosis.
                        this.taskResult.SetError(ErrorCode.FileException, "Excel konnte nicht geöffnet werden" + path + "\n" + ex, string.Empty);
                    }
                }

                // Runs on success too; a fresh result holds no error, so nothing is shown. On a
                // failed second open the method still returns null, and the caller must check for
                // it.
                this.TaskResultHandling();

                return returnData;
            }
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="fileName">filename.</param>
        /// <param name="directoryPath">The file directory.</param>
        public void DeleteFile(string fileName, string directoryPath)
        {
            lock (this.locker)
            {
                var filePath = Path.Combine(directoryPath, fileName);

                // Delete the file if it exists.
                if (File.Exists(filePath))
                {
                    // A missing file is not an error; the call just returns.
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="filePath">full file path.</param>
        public void DeleteFile(string filePath)
        {
            lock (this.locker)
            {
                // Delete the file if it exists.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Does the file exist.
        /// </summary>
        /// <param name="fileDirectory">The file directory.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>The full file path as string or null, if file not existing.</returns>
        public string DoesFileExist(string fileDirectory, string fileName)
        {
            // No lock is taken; the answer can change before the caller uses the path.
            var filePath = Path.Combine(fileDirectory, fileName);

            if (!File.Exists(filePath))
            {
                filePath = null;
            }

            return filePath;
        }

        /// <summary>
        /// Gets the file content and return it as string.
        /// </summary>
        /// <param name="filePath">The full file path as string or null, if file not existing.</param>
        /// <returns>the file content as string or null, if file not existing.</returns>
        public string GetFileContent(string filePath)
        {
            lock (this.locker)
            {
                string content = null;

                // Returns null, not an empty string, for a missing file, while LoadText returns an
                // empty string in that case.
                if (File.Exists(filePath))
                {
                    // Pass the file path and file name to the StreamReader constructor
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        // Read the stream to a string.
                        content = sr.ReadToEnd();

                        // close the stream
                        sr.Close();

                        // dispose
                        sr.Dispose();
                    }
                }

                return content;
            }
        }

        /// <summary>
        /// Gets the file content and return it as string.
        /// </summary>
        /// <param name="filePath">The full file path as string or null, if file not existing.</param>
        /// <returns>the file content as string or null, if file not existing.</returns>
        public async Task<string> GetFileContentAsync(string filePath)
        {
            string content = null;

            // Runs on a worker thread so the blocking lock and read stay off the UI thread.
            await Task.Run(() =>
            {
                lock (this.locker)
                {
                    if (!File.Exists(filePath))
                    {
                        return;
                    }

                    // Pass the file path and file name to the StreamReader constructor
                    using (var sr = new StreamReader(filePath))
                    {
                        // Read the stream to a string.
                        content = sr.ReadToEnd();

                        // close the stream
                        sr.Close();

                        // dispose
                        sr.Dispose();
                    }
                }
            });

            return content;
        }

        /// <summary>
        /// Copys the file.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="destinationFile">The destination file.</param>
        public void CopyFile(string sourceFile, string destinationFile)
        {
            lock (this.locker)
            {
                try
                {
                    // File.Copy without the overwrite flag throws when the destination exists;
                    // that case is reported through the error handler instead of being raised to
                    // the caller.
                    File.Copy(sourceFile, destinationFile);
                }
                catch (Exception ex)
                {
                    this.taskResult.SetError(ErrorCode.FileException, ex, "Datei konnte nicht kopiert werden " + sourceFile);
                }

                this.TaskResultHandling();
            }
        }

        /// <summary>
        /// Saves the text.
        /// </summary>
        /// <param name="fileDirectory">The file directory.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="text">The text.</param>
        public void SaveText(string fileDirectory, string filename, string text)
        {
            try
            {
                if (!Directory.Exists(fileDirectory))
                {
                    Directory.CreateDirectory(fileDirectory);
                }

                var path = Path.Combine(fileDirectory, filename);
                // Appends rather than replaces, so repeated calls grow the file. The folder is
                // created if missing, unlike WriteFile.
                File.AppendAllText(path, text, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                this.taskResult.SetError(ErrorCode.FileException, ex, "Text konnte nicht in Datei geschreiben werden " + filename);
            }

            this.TaskResultHandling();
        }

        /// <summary>
        /// Loads the text.
        /// </summary>
        /// <param name="fileDirectory">The file directory.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>the text.</returns>
        public string LoadText(string fileDirectory, string filename)
        {
            try
            {
                var path = Path.Combine(fileDirectory, filename);
                // A missing file reads as an empty string, so callers cannot tell it apart from an
                // empty file.
                return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            }
            catch (Exception ex)
            {
                this.taskResult.SetError(ErrorCode.FileException, ex, "Text konnte nicht aus Datei gelesen werden " + filename);

                this.TaskResultHandling();

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the files of directory.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="extensionFilter">Extension of the files to take. Optional.</param>
        /// <returns>a list of filenames.</returns>
        public List<string> GetFilesOfDirectory(string directory, string extensionFilter = "")
        {
            try
            {
                var files = Directory.GetFiles(directory);

                // The filter is a plain case-sensitive suffix match on the full path; ".xlsx" does
                // not match ".XLSX". Returned entries are full paths, not bare names.
                return !string.IsNullOrEmpty(extensionFilter)
                    ? files.Where(r => r.EndsWith(extensionFilter)).ToList()
                    : files.ToList();
            }
            catch (Exception ex)
            {
                this.taskResult.SetError(ErrorCode.FileException, ex, "Verzeichnis konnte nicht ausgelesen werden " + directory);

                this.TaskResultHandling();

                return new List<string>();
            }
        }

        /// <summary>
        /// Creates a zip file.
        /// </summary>
        /// <param name="fileDirectory">The file directory.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="filesDirectory">The directory of the files to zip.</param>
        /// <param name="fileList">The list of files to zip.</param>
        /// <returns>
        /// True if successful, false if not.
        /// </returns>
        public bool CreateZipFile(string fileDirectory, string filename, string filesDirectory, List<string> fileList)
        {
            try
            {
                var zipFilePath = Path.Combine(fileDirectory, filename);

                // The old archive is removed first because Create mode opens a fresh file.
                if (File.Exists(zipFilePath))
                {
                    this.DeleteFile(zipFilePath);
                }

                var archive = new ZipArchive(zipFilePath, ArchiveOpenMode.Create);

                foreach (var file in fileList)
                {
                    var path = Path.Combine(filesDirectory, file);
                    // Opening happens before the existence check, so a missing file throws here,
                    // the whole zip fails and false is returned.
                    FileStream fileStream = File.Open(path, FileMode.Open);

                    // Compares the full stream path against the bare archive name. The aim is to
                    // leave the archive out of its own contents.
                    if (fileStream.Name != filename)
                    {
                        if (File.Exists(path))
                        {
                            archive.AddFile(fileStream, file);
                        }

                        fileStream.Close();
                    }
                }

                // Save must come before Close, or the added entries are not written to disk.
                archive.Save();
                archive.Close();

                return true;
            }
            catch (Exception ex)
            {
                this.taskResult.SetError(ErrorCode.FileException, ex, "Zip-Archiv konnte nicht erstellt werden " + Path.Combine(fileDirectory, filename));

                this.TaskResultHandling();

                return false;
            }
        }

        #region Crash File

        /// <summary>
        /// Creates the crash marker file.
        /// </summary>
        public void CreateCrashFile()
        {
            try
            {
                var path = Path.Combine(this.RootDirectoryPath, "isCrash.txt");
                if (!File.Exists(path))
                {
                    // Only the file's presence matters; it is left empty.
                    FileStream crashFile = File.Create(path);
                }
            }
            catch (Exception ex)
            {
                this.taskResult.SetError(ErrorCode.FileException, ex, "isCrash.txt konnte nicht erstellt werden " + Path.Combine(this.RootDirectoryPath, "isCrash.txt"));

                this.TaskResultHandling();
            }
        }

        /// <summary>
        /// Checks whether the crash marker file exists.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the crash marker file exists; otherwise, <c>false</c>.
        /// </returns>
        public bool CheckCrashFile()
        {
            try
            {
                var path = Path.Combine(this.RootDirectoryPath, "isCrash.txt");
                // Presence of the marker is the whole signal; content is never read.
                return File.Exists(path) ? true : false;
            }
            catch (Exception ex)
            {
                this.taskResult.SetError(ErrorCode.FileException, ex);

                this.TaskResultHandling();

                return false;
            }
        }

        /// <summary>
        /// Deletes the crash marker file.
        /// </summary>
        public void DeleteCheckTxt()
        {
            try
            {
                var path = Path.Combine(this.RootDirectoryPath, "isCrash.txt");

                // Delete the file if it exists.
                if (File.Exists(path))
                {
                    // Removes the marker, so the next check reports no crash until the marker is
                    // created again.
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                this.taskResult.SetError(ErrorCode.FileException, ex, "isCrash.txt konnte nicht gelöscht werden " + Path.Combine(this.RootDirectoryPath, "isCrash.txt"));

                this.TaskResultHandling();
            }
        }
        #endregion
    }
}
