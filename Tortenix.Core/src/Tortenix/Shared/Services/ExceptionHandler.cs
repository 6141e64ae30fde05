/*
 * Reports failures to the user and records them in a daily log file and in a database log table,
 * and also manages the list of log files, deletes old ones and zips and shares them. An unhandled
 * exception goes through ErrorHandling, which wraps it in a failed TaskResult and passes it to
 * TaskResultHandling with the dialog off. TaskResultHandling builds the text with
 * TaskResultGenerateMessage, can show it with ShowMessageBox, and on failure rebuilds an exception
 * for LogException. LogException walks the inner-exception chain and writes each level to
 * LogMessageToFile and LogMessageToDB. Every method catches its own exceptions and calls itself
 * again, with the retries counted in one static dictionary shared by all instances.
 */
using MvvmCross;
using MvvmCross.Commands;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;

namespace Tortenix.Shared.Services
{
	public class ExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// Cached list of log file paths, filled on the first read of ErrorLogs and then changed
        /// only by DeleteOldErrorLogs here; LogMessageToFile adds to the list of the handler
        /// resolved from the IoC container.
        /// </summary>
        ObservableCollection<string> errorLogs;
        /// <summary>
        /// Created on the first read of SendErrorLogs and reused after that.
        /// </summary>
        MvxCommand sendErrorLogs;

        /// <summary>
        /// Retry counters keyed by method name and shared by every instance. The first failure adds
        /// the key at 0 and retries, and later failures increment it while it is below maxTries.
        /// That allows six retries per key, and because counts never reset, the budget lasts for
        /// the whole process rather than one call.
        /// </summary>
        static Dictionary<string, Int16> tries = new Dictionary<string, Int16>();
        /// <summary>
        /// Upper bound for the counters in tries; a counter that reaches 5 stops further
        /// self-retries for that key.
        /// </summary>
        static Int16 maxTries = 5;
        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string StackTrace => "";

        /// <summary>
        /// Entry point for callers that hold the error as object, for example from
        /// unhandled-exception events; it forwards to the handler registered in the IoC container.
        /// </summary>
        public void ErrorHandling(object exception)
        {
            try
            {
                // The cast throws for an argument that is not an Exception, so each retry fails
                // the same way until the shared "ErrorHandling" budget is used up.
                Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorHandling((Exception)exception);
            }
            catch (Exception exp)
            {
                // Shares the "ErrorHandling" key with the Exception overload, so failures in
                // either one use up the same budget.
                if (!tries.ContainsKey("ErrorHandling"))
                {
                    tries.Add("ErrorHandling", 0);
                    ErrorHandling(exception);
                }
                else
                {
                    if (tries["ErrorHandling"] < maxTries)
                    {
                        tries["ErrorHandling"]++;
                        ErrorHandling(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Treats the exception as UNHANDLED_EXCEPTION, logs it without a dialog, and then has the
        /// file service write a crash file.
        /// </summary>
        public void ErrorHandling(Exception exception)
        {
            try
            {
                TaskResult<bool> TaskResult = new TaskResult<bool>();
                TaskResult.SetError(ErrorCode.UNHANDLED_EXCEPTION, exception);
                // printException true puts the exception text and stack trace into the logged
                // message, and showMessageBox false keeps a crash from opening a dialog.
                TaskResultHandling(TaskResult, true, false);
                // Runs only after logging has returned, so the crash file comes after the log
                // entries.
                CreateCrashFile();
            }
            catch (Exception exp)
            {
                if (!tries.ContainsKey("ErrorHandling"))
                {
                    tries.Add("ErrorHandling", 0);
                    ErrorHandling(exception);
                }
                else
                {
                    if (tries["ErrorHandling"] < maxTries)
                    {
                        tries["ErrorHandling"]++;
                        ErrorHandling(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Shows and logs the outcome of an operation. The dialog is optional, logging happens only
        /// for failed results, and rethrowException rethrows the original exception at the end.
        /// </summary>
        public void TaskResultHandling(TaskResult<object> taskResult, bool printException = false, bool showMessageBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            string message;
            try
            {
                // An empty text, such as a success with no ResultMessage, ends the method here, so
                // nothing is logged and rethrowException is ignored.
                message = TaskResultGenerateMessage(taskResult, printException);
                if (String.IsNullOrEmpty(message))
                    return;

                // The dialog is not awaited, so logging below runs while it is still open and
                // okClicked or cancelClicked fire later.
                if (showMessageBox == true)
                    ShowMessageBox(message, confirm, okClicked, cancelClicked);

                if (taskResult.Success == false)
                {
                    Exception exception;
                    // Without an exception, the text the user saw is logged as a plain Exception.
                    if (taskResult.Exception == null)
                    {
                        if (String.IsNullOrEmpty(message))
                            exception = null;
                        else
                            exception = new Exception(message);
                    }
                    else
                    {
                        // This rebuilds the exception so the logged text matches the message the
                        // user saw. Activator.CreateInstance needs the original exception type to
                        // have a (string) or (string, Exception) constructor. If it has none, a
                        // plain Exception with the same text is logged instead.
                        if (String.IsNullOrEmpty(message))
                            exception = taskResult.Exception;
                        else if (taskResult.Exception.GetType() == typeof(TaskResultDefaultException))
                            exception = new TaskResultDefaultException(message, taskResult.Exception.StackTrace);
                        else if (taskResult.ErrorCode == Core.Utils.Enums.ErrorCode.OTHER_ERROR)
                            exception = CreateLogException(taskResult.Exception.GetType(), CaptionsManager.Instance.GetText("Error_Other") + Environment.NewLine + taskResult.Exception.Message + Environment.NewLine + taskResult.Exception.StackTrace, null);
                        else
                        {
                            // With printException the message already holds the exception text and
                            // stack trace, so the inner exception is left off to avoid logging
                            // them twice; otherwise it is attached and LogException logs it as a
                            // second level.
                            if (printException)
                            {
                                exception = CreateLogException(taskResult.Exception.GetType(), message, null);

                            }
                            else
                            {
                                exception = CreateLogException(taskResult.Exception.GetType(), message, taskResult.Exception);
                            }
                        }
                    }
                    // Logging the rebuilt exception rather than the original makes the log read
                    // like the dialog, with the original reached through InnerException when it is
                    // attached.
                    LogException(exception);
                }
            }
            catch (Exception exp)
            {
                // A retry repeats the whole sequence, so a dialog already shown before the failure
                // can appear again.
                if (!tries.ContainsKey("TaskResultHandling"))
                {
                    tries.Add("TaskResultHandling", 0);
                    TaskResultHandling(taskResult, printException, showMessageBox, confirm, okClicked, cancelClicked, rethrowException);
                } 
                else
                {
                    if (tries["TaskResultHandling"] < maxTries)
                    {
                        tries["TaskResultHandling"]++;
                        TaskResultHandling(taskResult, printException, showMessageBox, confirm, okClicked, cancelClicked, rethrowException);
                    }
                }
            }
            // Runs after the try/catch. A failed result with a null Exception makes this throw a
            // NullReferenceException, because C# throws that on a null throw.
            if (rethrowException)
                throw taskResult.Exception;
        }

        /// <summary>
        /// Rebuilds an exception of the given type with new text. For example, an IOException with
        /// inner null becomes new IOException(message), and a type without a matching constructor
        /// falls back to new Exception(message, inner).
        /// </summary>
        private static Exception CreateLogException(Type type, string message, Exception inner)
        {
            try
            {
                // The one-argument call is used when there is no inner exception, so types that
                // lack a (string, Exception) constructor still work in that case.
                if (inner == null)
                    return (Exception)Activator.CreateInstance(type, message);
                return (Exception)Activator.CreateInstance(type, message, inner);
            }
            catch (Exception)
            {
                return new Exception(message, inner);
            }
        }

        /// <summary>
        /// Chooses the user-facing text for a result: an empty string when there is nothing to say,
        /// otherwise a success message or a localized error, with exception details added when
        /// printException is set.
        /// </summary>
        public string TaskResultGenerateMessage(TaskResult<object> taskResult, bool printException = false)
        {
            try
            {
                // An empty string here makes TaskResultHandling do nothing.
                if (taskResult == null)
                    return "";

                string message;
                Type resultType = null;
                if (taskResult.Result != null)
                    resultType = taskResult.Result.GetType();
                // A success shows ResultMessage if there is one, and otherwise only the message of
                // a successful password-reset response; any other success yields no text.
                if (taskResult.Success == true)
                {
                    if (!String.IsNullOrEmpty(taskResult.ResultMessage))
                        message = taskResult.ResultMessage;
                    else if (resultType != null && resultType == typeof(GetPasswortResetResponse) && ((TaskResult<GetPasswortResetResponse>)taskResult).Result.Ok == true)
                        message = ((TaskResult<GetPasswortResetResponse>)taskResult).Result.Message;
                    else
                        message = "";

                }
                else
                {
                    // An explicit ErrorMessage wins over every caption chosen by error code.
                    if (!String.IsNullOrEmpty(taskResult.ErrorMessage))
                    {
                        // The & binds tighter than &&, so the Message check still runs only when
                        // Exception is not null. For example, ErrorMessage "Save failed" with
                        // exception "Timeout" and printException gives "Save failed", "Timeout"
                        // and the stack trace on three lines.
                        if (taskResult.Exception != null && taskResult.Exception.Message != "TaskResult Default Exception" & printException == true)
                            message = taskResult.ErrorMessage + Environment.NewLine + taskResult.Exception.Message + Environment.NewLine + taskResult.Exception.StackTrace;
                        else
                            message = taskResult.ErrorMessage;
                    }

                    else if (taskResult.ErrorCode == ErrorCode.OTHER_ERROR && taskResult.Exception != null)
                        message = CaptionsManager.Instance.GetText("Error_Other") + ": " + taskResult.Exception.Message;
                    else if (taskResult.ErrorCode == ErrorCode.SYNC_ERROR)
                        message = CaptionsManager.Instance.GetText("Error_SyncCommon");
                    else if (taskResult.Exception != null && taskResult.Exception.Message != "TaskResult Default Exception" & printException == true)
                        message = CaptionsManager.Instance.GetErrorMessage(taskResult.ErrorCode) + Environment.NewLine + taskResult.Exception.Message + Environment.NewLine + taskResult.Exception.StackTrace;
                    else
                        message = CaptionsManager.Instance.GetErrorMessage(taskResult.ErrorCode);
                }
                return message;
            }
            catch (Exception exp)
            {
                // After a failure the method returns what its retry returns; once the
                // "TaskResultGenerateMessage" budget is spent it returns "", and the caller then
                // shows and logs nothing.
                if (!tries.ContainsKey("TaskResultGenerateMessage"))
                {
                    tries.Add("TaskResultGenerateMessage", 0);
                    return TaskResultGenerateMessage(taskResult, printException);
                }
                else
                {
                    if(tries["TaskResultGenerateMessage"] < maxTries)
                    {
                        tries["TaskResultGenerateMessage"]++;
                        return TaskResultGenerateMessage(taskResult, printException);
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Returns at once without waiting for the dialog; failures inside the dialog are handled
        /// by ShowMessageBoxAsync's own catch.
        /// </summary>
        public void ShowMessageBox(string message, bool confirm = false, Action okClicked = null, Action cancelClicked = null)
        {

            try
            {
                ShowMessageBoxAsync(message, confirm, okClicked, cancelClicked);
            }
            catch (Exception exp)
            {
                if (!tries.ContainsKey("ShowMessageBox"))
                {
                    tries.Add("ShowMessageBox", 0);
                    ShowMessageBox(message, confirm, okClicked, cancelClicked);
                }
                else
                {
                    if (tries["ShowMessageBox"] < maxTries)
                    {
                        tries["ShowMessageBox"]++;
                        ShowMessageBox(message, confirm, okClicked, cancelClicked);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a confirm dialog or a plain alert, and for a confirm runs okClicked or
        /// cancelClicked when the user answers.
        /// </summary>
        private static async void ShowMessageBoxAsync(string  message, bool confirm = false, Action okClicked = null, Action cancelClicked = null)
        {
            try
            {
                // An empty or null message shows no dialog, so the callbacks are not run either.
                if (String.IsNullOrEmpty(message))
                    return;

                if (confirm)
                {
                    // Uses no title; the button texts come from the caption keys "Button_Confirm"
                    // and "Button_Cancle".
                    bool clicked = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(message, null, CaptionsManager.Instance.GetText("Button_Confirm"), CaptionsManager.Instance.GetText("Button_Cancle"));
                    {
                        // Any answer other than confirm, including closing the dialog, runs
                        // cancelClicked; a null callback is skipped.
                        if (clicked == true)
                            okClicked?.Invoke();
                        else
                            cancelClicked?.Invoke();
                    }
                }
                else
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(message);
                }
            }
            catch (Exception exp)
            {
                // The retry is not awaited, so it runs on its own and can show the dialog again.
                if (!tries.ContainsKey("ShowMessageBoxAsync"))
                {
                    tries.Add("ShowMessageBoxAsync", 0);
                    ShowMessageBoxAsync(message, confirm, okClicked, cancelClicked);
                }
                else
                {
                    if (tries["ShowMessageBoxAsync"] < maxTries)
                    {
                        tries["ShowMessageBoxAsync"]++;
                        ShowMessageBoxAsync(message, confirm, okClicked, cancelClicked);
                    }
                }
            }
        }

        /// <summary>
        /// Protokolliert eine Ausnahme
        /// </summary>
        /// <param name="exp">Ausgegebener Fehler</param>
        public void LogException (Exception exp)
        {
            try
            {
                // A null exception is ignored.
                if (exp == null)
                    return;
                // Each pass logs one level of the exception chain. A wrapper with one inner
                // exception gives two file entries and two database rows, the outer one first.
                while (true)
                {
                    // Also sends the exception to the Trace error channel before the file and
                    // database writes.
                    Trace.Error(exp, "LogException", 289);

                    ISessionService sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
                    IDatabaseService databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();

                    // The current user comes from the database by AppSettings.CurrentUserID; if
                    // none is found, the "User:" line stays empty.
                    LocalUser user = databaseService.GetLocalUserById(AppSettings.CurrentUserID);

                    // Header of each file entry: a dd.MM.yyyy HH:mm:ss timestamp, client name,
                    // user and app version, each on its own line.
                    string logMesage = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + Environment.NewLine +
                        sessionService?.ClientName + Environment.NewLine +
                        "User: " + user?.Name + Environment.NewLine +
                        "AppVersion: " + sessionService?.AppVersion + Environment.NewLine;

                    string details = exp.Message + Environment.NewLine;
                    // Exception.Data entries go into both texts as "key:value" lines, so extra
                    // context attached to an exception is kept.
                    foreach (DictionaryEntry entry in exp.Data)
                    {
                        logMesage += entry.Key?.ToString() + ":" + entry.Value?.ToString() + Environment.NewLine;
                        details += entry.Key?.ToString() + ":" + entry.Value?.ToString() + Environment.NewLine;
                    }

                    logMesage += "Fehler: " + exp.Message + Environment.NewLine +
                    exp.StackTrace + Environment.NewLine +
                    Environment.NewLine;

                    // The file gets the full entry with header and stack trace, while the database
                    // row keeps the client, user and version in their own columns.
                    LogMessageToFile(logMesage);
                    // The row title holds only the exception type name, for example "Unbehandelter
                    // Fehler: IOException"; the message, Data lines and stack trace go into
                    // details.
                    LogMessageToDB("Unbehandelter Fehler: " + exp.GetType().Name, details + exp.StackTrace, user?.Name, sessionService?.AppVersion, sessionService?.ClientName);

                    // The loop ends at the innermost exception.
                    if (exp.InnerException != null)
                        exp = exp.InnerException;
                    else
                        break;
                }
            }
            catch (Exception except)
            {
                // exp is reassigned inside the loop, so a retry starts again at the level that
                // failed rather than at the outermost exception.
                if (!tries.ContainsKey("LogException"))
                {
                    tries.Add("LogException", 0);
                    LogException(exp);
                }
                else
                {
                    if (tries["LogException"] < maxTries)
                    {
                        tries["LogException"]++;
                        LogException(exp);
                    }
                }
            }
        }

        /// <summary>
        /// Logs a free-text message with details, looking up the current user from the database
        /// like LogException does.
        /// </summary>
        public void LogInfo(string message, string detail)
        {
            try
            {
                ISessionService sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
                IDatabaseService databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();

                // This lookup is the only difference from the three-argument overload, which takes
                // the user name from the caller.
                LocalUser user = databaseService.GetLocalUserById(AppSettings.CurrentUserID);
                string logMesage = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + Environment.NewLine +
                sessionService?.ClientName + Environment.NewLine +
                "User: " + user?.Name + Environment.NewLine +
                "AppVersion: " + sessionService?.AppVersion + Environment.NewLine +
                "Fehler: " + message + Environment.NewLine +
                Environment.NewLine;

                LogMessageToFile(logMesage);
                // Unlike the three-argument overload, the database title gets the "Unbehandelter
                // Fehler: " prefix.
                LogMessageToDB("Unbehandelter Fehler: " + message, detail, user?.Name, sessionService?.AppVersion, sessionService?.ClientName);

            }
            catch (Exception except)
            {
                // A failure is logged as an exception through LogException and uses the
                // "LogException" budget, the same one LogException's own retries use.
                if (!tries.ContainsKey("LogException"))
                {
                    tries.Add("LogException", 0);
                    LogException(except);
                }
                else
                {
                    if (tries["LogException"] < maxTries)
                    {
                        tries["LogException"]++;
                        LogException(except);
                    }
                }
            }
        }

        /// <summary>
        /// Fehleranalyse auf Infos (Debugzwecke)
        /// </summary>
        /// <param name="message">Fehlermeldung</param>
        public void LogInfo(string message, string detail, string username)
        {
            // Used when the caller already knows the user name, so no database lookup is needed
            // before writing; the database title is the message without a prefix.
            try
            {
                ISessionService sessionService = Mvx.IoCProvider.Resolve<ISessionService>();

                string logMesage = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + Environment.NewLine +
                sessionService?.ClientName + Environment.NewLine +
                "User: " + username + Environment.NewLine +
                "AppVersion: " + sessionService?.AppVersion + Environment.NewLine +
                "Fehler: " + message + Environment.NewLine +
                Environment.NewLine;

                LogMessageToFile(logMesage);

                LogMessageToDB(message, detail, username, sessionService?.AppVersion, sessionService?.ClientName);
            }
            catch (Exception exp)
            {
                if (!tries.ContainsKey("LogException"))
                {
                    tries.Add("LogException", 0);
                    LogException(exp);
                }
                else
                {
                    if (tries["LogException"] < maxTries)
                    {
                        tries["LogException"]++;
                        LogException(exp);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row to the local Log table with the current time and "App" as the source.
        /// </summary>
        private void LogMessageToDB(string message, string details, string username, string programversion, string clientname)
        {
            try
            {
                Tortenix.Core.Database.Tables.Log entry = new Tortenix.Core.Database.Tables.Log()
                {
                    Anmeldename = username,
                    Computername = clientname,
                    Datum = DateTime.Now,
                    Details = details,
                    Meldung = message,
                    Programmversion = programversion,
                    Quelle = "App",
                    IdServer = -1
                };

                // The database service is resolved when the call runs, not cached, so the service
                // currently registered is used.
                Mvx.IoCProvider.Resolve<IDatabaseService>().InsertLog(entry);
            }
            catch (Exception exp)
            {
                if (!tries.ContainsKey("LogMessageToDB"))
                {
                    tries.Add("LogMessageToDB", 0);
                    LogMessageToDB(message,details, username, programversion, clientname);
                }
                else
                {
                    if (tries["LogMessageToDB"] < maxTries)
                    {
                        tries["LogMessageToDB"]++;
                        LogMessageToDB(message, details, username, programversion, clientname);
                    }
                }
            }
        }

        /// <summary>
        /// Speichert eine Logmeldung in eine Datei
        /// </summary>  
        /// <param name="message">Fehlertext</param>
        private string LogMessageToFile(string message)
        {
            // Writes an entry to the day's log file and returns the file's contents as read back
            // from the file service, or "" once the retry budget is spent.
            try
            {
                var filepath = Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath;
                // One file per calendar day, named Error_yyyy_MM_dd.log; DeleteOldErrorLogs reads
                // the date back from this name.
                var filename = "Error_" + DateTime.Now.ToString("yyyy_MM_dd") + ".log";
                // Registers the path with the handler resolved from the container so that sharing
                // includes today's file. Entries are compared as plain strings, so this path must
                // have the same form as the one in the directory listing.
                if (!Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.Contains(filepath + "/" + filename))
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.Add(filepath + "/" + filename);

                Mvx.IoCProvider.Resolve<IFileService>().SaveText(filepath, filename, message);
                // The shown callers ignore this return value.
                return Mvx.IoCProvider.Resolve<IFileService>().LoadText(filepath, filename);
            }
            catch (Exception exp)
            {
                if (!tries.ContainsKey("LogMessageToFile"))
                {
                    tries.Add("LogMessageToFile", 0);
                    return LogMessageToFile(message);
                }
                else
                {
                    if (tries["LogMessageToFile"] < maxTries)
                    {
                        tries["LogMessageToFile"]++;
                        return LogMessageToFile(message);
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// L?schen der alten Fehlerlogs
        /// </summary>  
        /// <param name="startDate">Aufzubewahrender Zeitraum</param>
        public void DeleteOldErrorLogs(DateTime startDate)
        {
            // Deletes log files whose name date is before startDate and removes them from the
            // cached list.
            try
            {
                var filepath = Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath;
                // Gets the date from the file name: ".../Error_yyyy_MM_dd.log" is stripped to
                // "yyyy-MM-dd" and parsed. The query is lazy, so a .log file whose name does not
                // parse throws inside the foreach, after earlier files may already be deleted, and
                // the retry starts the list again.
                var files = Mvx.IoCProvider.Resolve<IFileService>().GetFilesOfDirectory(filepath, ".log").Select(file => new { file, date = DateTime.Parse(file.Replace(filepath, "").Replace("Error_", "").Replace("/", "").Replace("\\", "").Replace(".log", "").Replace("_", "-")) }).Where(b => b.date < startDate).Select(b => b.file);
                foreach (var file in files)
                {
                    Mvx.IoCProvider.Resolve<IFileService>().DeleteFile(file);
                    // The ? skips this when ErrorLogs has never been read; the list would then be
                    // loaded fresh from the directory later.
                    errorLogs?.Remove(file);
                }
            }
            catch (Exception exp)
            {
                if (!tries.ContainsKey("DeleteOldErrorLogs"))
                {
                    tries.Add("DeleteOldErrorLogs", 0);
                    DeleteOldErrorLogs(startDate);
                }
                else
                {
                    if (tries["DeleteOldErrorLogs"] < maxTries)
                    {
                        tries["DeleteOldErrorLogs"]++;
                        DeleteOldErrorLogs(startDate);
                    }
                }
            }
        }


        public ObservableCollection<string> ErrorLogs
        {
            get
            {
                // The directory is read only on the first access; after that the list changes only
                // through adds and removes made in this class, and bound views are notified by the
                // ObservableCollection.
                errorLogs = errorLogs ?? new ObservableCollection<string>(Mvx.IoCProvider.Resolve<IFileService>().GetFilesOfDirectory(Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath, ".log"));
                return errorLogs;
            }
        }

        public ICommand SendErrorLogs
        {
            get
            {
                // Built once so that bindings keep the same command instance.
                sendErrorLogs = sendErrorLogs ?? new MvxCommand(OnSendErrorLogs);
                return sendErrorLogs;
            }
        }
       
        /// <summary>
        /// Zips all listed log files in the logging directory and opens the platform share sheet
        /// for the archive.
        /// </summary>
        public async void OnSendErrorLogs()
        {
            try
            {
                var errorLogs = Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs;
                var errorLogDirectory = Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath;

                // The archive is named from the app title with spaces turned into underscores,
                // then "ErrorLog", the yyyy_MM_dd date and ".zip".
                var zipfile = Mvx.IoCProvider.Resolve<IAppService>().AppTitle.Replace(" ", "_") + "ErrorLog" + DateTime.Now.ToString("yyyy_MM_dd") + ".zip";
                // The file service gets bare file names: the directory and any slashes are removed
                // from each listed path.
                var ok = Mvx.IoCProvider.Resolve<IFileService>().CreateZipFile(errorLogDirectory, zipfile, errorLogDirectory, errorLogs.Select(r => r.Replace(errorLogDirectory, "").Replace("/", "").Replace("\\", "")).ToList());
                if (ok == true)
                {
                    // The share sheet opens only when the zip file was created; otherwise the
                    // method ends without a message.
                    var zippath = Path.Combine(errorLogDirectory, zipfile);
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Share",
                        File = new ShareFile(zippath)
                    });
                }
            }
            catch (Exception exp)
            {
                // The retry is not awaited, so it runs on its own after this call has returned.
                if (!tries.ContainsKey("OnSendErrorLogs"))
                {
                    tries.Add("OnSendErrorLogs", 0);
                    OnSendErrorLogs();
                }
                else
                {
                    if (tries["OnSendErrorLogs"] < maxTries)
                    {
                        tries["OnSendErrorLogs"]++;
                        OnSendErrorLogs();
                    }
                }
            }
        }
        /// <summary>
        /// Called by ErrorHandling after the unhandled exception has been logged; it has no catch,
        /// so a failure here reaches ErrorHandling's retry.
        /// </summary>
        public void CreateCrashFile()
        {
            Mvx.IoCProvider.Resolve<IFileService>().CreateCrashFile();
        }
    }
}
