/*
 * Turns task results and exceptions into user-facing messages, shows them in dialogs, and records
 * failures in a daily log file and a local database log table. ErrorHandling wraps an exception in
 * a failed TaskResult and hands it to TaskResultHandling. That method builds text with
 * TaskResultGenerateMessage, may show it through ShowMessageBox, and logs failures through
 * LogException, which writes each exception in the inner chain through LogMessageToFile and
 * LogMessageToDB. Most methods catch their own failures and call themselves again, limited by the
 * static per-name counters in tries. ErrorLogs caches the log file paths, which LogMessageToFile
 * and DeleteOldErrorLogs update, and SendErrorLogs zips those files and opens the share sheet.
 */
using Acr.UserDialogs;
using Android.OS;
using MvvmCross;
using MvvmCross.Commands;
using Tortenix.Core;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Helper;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Tortenix.Shared.Services
{
    public class ExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// Failure counters keyed by method name and shared by every instance. The first failure
        /// adds the key with 0 and retries, and each later failure increments it and retries until
        /// it reaches maxTries. That gives up to six retries per name for the life of the process,
        /// and nothing in this class resets them. Overloads share a key, because nameof returns the
        /// same name for both.
        /// </summary>
        static Dictionary<string, short> tries = new Dictionary<string, short>();
        static short maxTries = 5;
        /// <summary>
        /// Backing list for ErrorLogs, filled on first read.
        /// </summary>
        private ObservableCollection<string> errorLogs;

        public string StackTrace => "";
        /// <summary>
        /// Casts the object to Exception and forwards it to the handler resolved from the
        /// container. A null argument casts to null. A non-Exception object fails the cast on every
        /// retry, so it uses up the shared ErrorHandling counter and is then dropped.
        /// </summary>
        public void ErrorHandling(object exception)
        {
            try
            {
                Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorHandling((Exception)exception);
            }
            catch (Exception e)
            {
                // Both ErrorHandling overloads count under the same key, so failures in either use
                // the same budget.
                if (tries.ContainsKey(nameof(ErrorHandling)) == false || tries[nameof(ErrorHandling)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(ErrorHandling)) == false)
                        tries.Add(nameof(ErrorHandling), 0);
                    else tries[nameof(ErrorHandling)]++;
                    ErrorHandling(exception);
                }
            }
        }
        /// <summary>
        /// Records an unexpected exception without a dialog and then creates a crash file. If
        /// CreateCrashFile throws, the catch reruns the whole method, so the exception is handled
        /// and logged again.
        /// </summary>
        public void ErrorHandling(Exception exception)
        {
            try
            {
                var result = new TaskResult<bool>();
                result.SetError(ErrorCode.Unhandled, exception);
                // printException true lets the message carry the exception text and stack trace,
                // and showMessageBox false skips the dialog.
                TaskResultHandling((TaskResult<object>)result, true, false);
                CreateCrashFile();

            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(ErrorHandling)) == false || tries[nameof(ErrorHandling)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(ErrorHandling)) == false)
                        tries.Add(nameof(ErrorHandling), 0);
                    else tries[nameof(ErrorHandling)]++;
                    ErrorHandling(exception);
                }
            }
        }

        /// <summary>
        /// Builds the message and returns early when it is empty, which also skips the rethrow at
        /// the end. A successful result only shows its message. A failed result also has an
        /// exception built from the message and logged. A failure inside this method reruns all of
        /// it, including the dialog.
        /// </summary>
        public void TaskResultHandling(TaskResult<object> taskResult, bool printException = false, bool showMessageBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            try
            {
                var message = TaskResultGenerateMessage(taskResult, printException);

                if (string.IsNullOrEmpty(message))
                    return;

                if (showMessageBox)
                    ShowMessageBox(message, confirm, okClicked, cancelClicked);

                if (!taskResult.Success)
                {
                    // Chooses which exception to log. With no exception, a plain Exception carries
                    // the message. A TaskResultDefaultException is rebuilt with the message and
                    // its original stack trace text. ErrorCode.Other builds the same type from one
                    // string of caption, message and stack. With printException the message
                    // already holds those details, so it is passed alone. Otherwise the original
                    // becomes the inner exception, and LogException then writes both. Activator
                    // needs the type to have a matching string or string-and-Exception
                    // constructor, or it throws and the catch retries.
                    Exception exceptionToLog;
                    if (taskResult.Exception == null)
                        exceptionToLog = string.IsNullOrEmpty(message) ? null : new Exception(message);
                    else if (string.IsNullOrEmpty(message))
                        exceptionToLog = taskResult.Exception;
                    else if (taskResult.Exception.GetType() == typeof(TaskResultDefaultException))
                        exceptionToLog = new TaskResultDefaultException(message, taskResult.Exception.StackTrace);
                    else if (taskResult.ErrorCode == ErrorCode.Other)
                        exceptionToLog = (Exception)Activator.CreateInstance(taskResult.Exception.GetType(), CaptionsManager.Instance.GetText("Error_Other") + Environment.NewLine + taskResult.Exception.Message + Environment.NewLine + taskResult.Exception.StackTrace);
                    else if (printException)
                        exceptionToLog = (Exception)Activator.CreateInstance(taskResult.Exception.GetType(), message);
                    else exceptionToLog = (Exception)Activator.CreateInstance(taskResult.Exception.GetType(), message, taskResult.Exception);

                    LogException(exceptionToLog);
                }
            }
            catch (Exception e)
            {
                // The retry passes the same arguments, so a message box that was already shown
                // opens again.
                if (tries.ContainsKey(nameof(TaskResultHandling)) == false || tries[nameof(TaskResultHandling)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(TaskResultHandling)) == false)
                        tries.Add(nameof(TaskResultHandling), 0);
                    else tries[nameof(TaskResultHandling)]++;
                    TaskResultHandling(taskResult, printException, showMessageBox, confirm, okClicked, cancelClicked, rethrowException);
                }
            }
            // Runs after the try and catch, so it also runs when handling failed. It throws the
            // result's original exception, not the rebuilt one that was logged.
            if (rethrowException)
                throw taskResult.Exception;
        }

        /// <summary>
        /// Returns an empty string for a null result, and callers treat an empty string as nothing
        /// to show or log. A successful result uses ResultMessage if set. Otherwise it uses the
        /// Message of a GetPasswortResetResponse whose Ok is true, and in every other case it stays
        /// empty.
        /// </summary>
        public string TaskResultGenerateMessage(TaskResult<object> taskResult, bool printException = false)
        {
            try
            {
                if (taskResult == null)
                    return "";

                string message = "";
                Type resultType = null;
                if (taskResult.Result != null)
                    resultType = taskResult.Result.GetType();
                if (taskResult.Success)
                {
                    if (!string.IsNullOrEmpty(taskResult.ResultMessage))
                        message = taskResult.ResultMessage;
                    else
                    {
                        if (resultType != null && resultType == typeof(GetPasswortResetResponse))
                        {
                            // Reached only when the result object is a GetPasswortResetResponse,
                            // so the cast matches the stored type.
                            var response = (TaskResult<GetPasswortResetResponse>)taskResult;
                            if (response.Result.Ok)
                                message = response.Result.Message;
                        }
                    }
                }
                else
                {
                    // For failures the order is: an explicit ErrorMessage, then for
                    // ErrorCode.Other the localized caption joined with the exception message,
                    // then the common sync caption for ErrorCode.Sync, then with printException
                    // the localized error text plus the exception message and stack, and last the
                    // localized text for the error code alone.
                    if (!string.IsNullOrEmpty(taskResult.ErrorMessage))
                    {
                        // The "TaskResult Default Exception" text marks the placeholder exception,
                        // whose details are never added. A null Exception uses the error message
                        // alone.
                        if (taskResult.Exception != null && taskResult.Exception.Message != "TaskResult Default Exception" & printException)
                            message = $"{taskResult.ErrorMessage}{Environment.NewLine}{taskResult.Exception.Message}{Environment.NewLine}{taskResult.Exception.StackTrace}";
                        else
                            message = taskResult.ErrorMessage;
                    }
                    else if (taskResult.ErrorCode == ErrorCode.Other && taskResult.Exception != null)
                        message = CaptionsManager.Instance.GetText("Error_Other") + ": " + taskResult.Exception.Message;
                    else if (taskResult.ErrorCode == ErrorCode.Sync)
                        message = CaptionsManager.Instance.GetText("Error_SyncCommon");
                    else if (taskResult.Exception.Message != "TaskResult Default Exception" & printException)
                        message = $"{CaptionsManager.Instance.GetErrorMessage(taskResult.ErrorCode)}{Environment.NewLine}{taskResult.Exception.Message}{Environment.NewLine}{taskResult.Exception.StackTrace}";
                    else message = CaptionsManager.Instance.GetErrorMessage(taskResult.ErrorCode);

                }

                return message;
            }
            catch (Exception e)
            {
                // Same limit as the other methods. After the sixth retry it returns an empty
                // string, so a message that keeps failing ends up shown as nothing.
                if (tries.ContainsKey(nameof(TaskResultGenerateMessage)) == true)
                {
                    if (tries[nameof(TaskResultGenerateMessage)] >= maxTries)
                        return "";
                    else tries[nameof(TaskResultGenerateMessage)]++;
                }
                else tries.Add(nameof(TaskResultGenerateMessage), 0);
                return TaskResultGenerateMessage(taskResult, printException);
            }
        }

        /// <summary>
        /// ShowMessageBoxAsync is async void and is not awaited, so this returns once the dialog
        /// has been started. Errors after its first await are caught inside that method, not here.
        /// </summary>
        public void ShowMessageBox(string message, bool confirm = false, Action okClicked = null, Action cancelClicked = null)
        {
            try { ShowMessageBoxAsync(message, confirm, okClicked, cancelClicked); }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(ShowMessageBox)) == false || tries[nameof(ShowMessageBox)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(ShowMessageBox)) == false)
                        tries.Add(nameof(ShowMessageBox), 0);
                    else tries[nameof(ShowMessageBox)]++;
                    ShowMessageBox(message, confirm, okClicked, cancelClicked);
                }
            }
        }
        /// <summary>
        /// Does nothing for an empty message. Confirm mode shows a two-button dialog with no title,
        /// using localized confirm and cancel captions; otherwise a single alert is shown.
        /// </summary>
        static async void ShowMessageBoxAsync(string message, bool confirm = false, Action okClicked = null, Action cancelClicked = null)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                    return;

                if (confirm)
                {
                    // An exception thrown by okClicked or cancelClicked is also caught below, and
                    // the retry shows the same dialog again.
                    var result = await UserDialogs.Instance.ConfirmAsync(message, null, CaptionsManager.Instance.GetText("Button_Confirm"), CaptionsManager.Instance.GetText("Button_Cancle"));
                    // Each choice runs only its own callback, if one was given.
                    if (result)
                        okClicked?.Invoke();
                    else
                        cancelClicked?.Invoke();
                }
                else
                    await UserDialogs.Instance.AlertAsync(message);
            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(ShowMessageBoxAsync)) == false || tries[nameof(ShowMessageBoxAsync)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(ShowMessageBoxAsync)) == false)
                        tries.Add(nameof(ShowMessageBoxAsync), 0);
                    else tries[nameof(ShowMessageBoxAsync)]++;
                    ShowMessageBoxAsync(message, confirm, okClicked, cancelClicked);
                }
            }
        }

        /// <summary>
        /// Does nothing for null. Otherwise it walks the exception and then each InnerException in
        /// turn, writing every one to Trace, to the daily file and to the database. Because exp is
        /// reassigned in the loop, a failure partway through retries from the exception that
        /// failed, not from the outermost one.
        /// </summary>
        public void LogException(Exception exp)
        {
            try
            {
                if (exp == null)
                    return;
                do
                {
                    Trace.Error(exp);
                    // Services and the current user are resolved again on each pass.
                    // Null-conditional access lets a missing session or user leave those header
                    // fields empty.
                    var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
                    var user = Mvx.IoCProvider.Resolve<IDatabaseService>().GetLocalUserById(AppSettings.CurrentUserID);
                    // File entry header: timestamp in day.month.year hour:minute:second form,
                    // client name, user name and app version, each on its own line.
                    var logmessage = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + Environment.NewLine + sessionService?.ClientName + Environment.NewLine + "User: " + user?.Name + Environment.NewLine + "AppVersion: " + sessionService?.AppVersion + Environment.NewLine;
                    var logdetail = exp.Message + Environment.NewLine;
                    // Each entry of the exception's Data dictionary goes to both the file text and
                    // the database detail. A null key or value prints as empty.
                    foreach (DictionaryEntry item in exp.Data)
                    {
                        logmessage += item.Key?.ToString() + ":" + item.Value?.ToString() + Environment.NewLine;
                        logdetail += item.Key?.ToString() + ":" + item.Value?.ToString() + Environment.NewLine;

                    }
                    // A blank line ends each entry so that entries stay apart in the shared daily
                    // file.
                    logmessage += "Fehler: " + exp.Message + Environment.NewLine + exp.StackTrace + Environment.NewLine + Environment.NewLine;
                    LogMessageToFile(logmessage);
                    // The database row's message names only the exception type. Its detail holds
                    // the message, the Data entries and the stack trace.
                    LogMessageToDB("Unbehandelter Fehler: " + exp.GetType().Name, logdetail + exp.StackTrace, user?.Name, sessionService?.AppVersion, sessionService?.ClientName);
                    if (exp.InnerException == null)
                        break;
                    exp = exp.InnerException;
                } while (true);
            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(LogException)) == false || tries[nameof(LogException)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(LogException)) == false)
                        tries.Add(nameof(LogException), 0);
                    else tries[nameof(LogException)]++;
                    LogException(exp);
                }
            }
        }
        /// <summary>
        /// Logs a caller-supplied message for the current user, with the same header as
        /// LogException. The database message gets the same prefix. On failure it logs the caught
        /// exception through LogException instead of retrying, and counts that under the
        /// LogException key.
        /// </summary>
        public void LogInfo(string message, string detail)
        {
            try
            {
                var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
                var user = Mvx.IoCProvider.Resolve<IDatabaseService>().GetLocalUserById(AppSettings.CurrentUserID);
                var logmessage = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + Environment.NewLine + sessionService?.ClientName + Environment.NewLine + "User: " + user?.Name + Environment.NewLine + "AppVersion: " + sessionService?.AppVersion + Environment.NewLine + "Fehler: " + message + Environment.NewLine + Environment.NewLine;
                LogMessageToFile(logmessage);
                LogMessageToDB("Unbehandelter Fehler: " + message, detail, user?.Name, sessionService?.AppVersion, sessionService?.ClientName);
            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(LogException)) == false || tries[nameof(LogException)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(LogException)) == false)
                        tries.Add(nameof(LogException), 0);
                    else tries[nameof(LogException)]++;
                    LogException(e);
                }
            }
        }

        /// <summary>
        /// Same as the other overload, but the caller supplies the user name and the database
        /// message is stored without a prefix.
        /// </summary>
        public void LogInfo(string message, string detail, string username)
        {
            try
            {
                var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
                var logmessage = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + Environment.NewLine + sessionService?.ClientName + Environment.NewLine + "User: " + username + Environment.NewLine + "AppVersion: " + sessionService?.AppVersion + Environment.NewLine + "Fehler: " + message + Environment.NewLine + Environment.NewLine;
                LogMessageToFile(logmessage);
                LogMessageToDB(message, detail, username, sessionService?.AppVersion, sessionService?.ClientName);
            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(LogException)) == false || tries[nameof(LogException)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(LogException)) == false)
                        tries.Add(nameof(LogException), 0);
                    else tries[nameof(LogException)]++;
                    LogException(e);
                }
            }
        }



        /// <summary>
        /// Inserts one Log row with source "App" and IdServer -1, and the current time as its date.
        /// After the retry limit a failing insert is dropped silently.
        /// </summary>
        private void LogMessageToDB(string message, string details, string username, string programversion, string clientname)
        {
            try
            {
                var newLog = new Log()
                {
                    Anmeldename = username
                ,
                    Computername = clientname
                ,
                    Datum = DateTime.Now
                ,
                    Details = details
                ,
                    Meldung = message
                ,
                    Programmversion = programversion
                ,
                    Quelle = "App"
                ,
                    IdServer = -1
                };
                Mvx.IoCProvider.Resolve<IDatabaseService>().InsertLog(newLog);
            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(LogMessageToDB)) == true)
                {
                    if (tries[nameof(LogMessageToDB)] >= maxTries)
                        return;
                    else tries[nameof(LogMessageToDB)]++;
                }
                else tries.Add(nameof(LogMessageToDB), 0);
                LogMessageToDB(message, details, username, programversion, clientname);
            }
        }

        /// <summary>
        /// Writes the text to the day's file Error_yyyy_MM_dd.log in the logging directory and
        /// returns the file's content as loaded afterwards. The path is registered in ErrorLogs
        /// first so the share command includes it. After the retry limit it returns an empty
        /// string.
        /// </summary>
        private string LogMessageToFile(string message)
        {
            try
            {
                string dir = Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath;
                var filename = "Error_" + DateTime.Now.ToString("yyyy_MM_dd") + ".log";

                // The Contains check keeps one entry per day's file in the list of the handler
                // resolved from the container. The path uses a "/" separator, which
                // DeleteOldErrorLogs and OnSendErrorLogs strip off again.
                if (!Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.Contains(dir + "/" + filename))
                    Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.Add(dir + "/" + filename);

                Mvx.IoCProvider.Resolve<IFileService>().SaveText(dir, filename, message);
                return Mvx.IoCProvider.Resolve<IFileService>().LoadText(dir, filename);
            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(LogMessageToFile)) == true)
                {
                    if (tries[nameof(LogMessageToFile)] >= maxTries)
                        return "";
                    else tries[nameof(LogMessageToFile)]++;
                }
                else tries.Add(nameof(LogMessageToFile), 0);
                return LogMessageToFile(message);
            }
        }
        /// <summary>
        /// Deletes log files dated strictly before startDate and removes them from ErrorLogs. The
        /// date comes from the file name: the directory, "Error_", separators and ".log" are
        /// stripped and underscores become hyphens, so Error_yyyy_MM_dd.log becomes yyyy-MM-dd for
        /// DateTime.Parse.
        /// </summary>
        public void DeleteOldErrorLogs(DateTime startDate)
        {
            try
            {
                string filepath = Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath;
                // The query is lazy, so parsing happens during the foreach. A .log name that does
                // not parse throws after earlier files are already deleted, and each retry meets
                // the same file again until the counter runs out.
                var files = Mvx.IoCProvider.Resolve<IFileService>().GetFilesOfDirectory(filepath, ".log").Select(file => new { file, date = DateTime.Parse(file.Replace(filepath, "").Replace("Error_", "").Replace("/", "").Replace("\\", "").Replace(".log", "").Replace("_", "-")) }).Where(e => e.date < startDate).Select(e => e.file);
                foreach (var file in files)
                {
                    Mvx.IoCProvider.Resolve<IFileService>().DeleteFile(file);
                    // Removes the path from this instance's ErrorLogs, which loads itself from the
                    // directory if it has not been read before.
                    ErrorLogs.Remove(file);
                }
            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(DeleteOldErrorLogs)) == false || tries[nameof(DeleteOldErrorLogs)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(DeleteOldErrorLogs)) == false)
                        tries.Add(nameof(DeleteOldErrorLogs), 0);
                    else tries[nameof(DeleteOldErrorLogs)]++;
                    DeleteOldErrorLogs(startDate);
                }
            }
        }

        /// <summary>
        /// Loaded once from the .log files in the logging directory and then kept in memory. Later
        /// changes come only from LogMessageToFile adding paths and DeleteOldErrorLogs removing
        /// them. Being observable, it lets bound views follow those changes.
        /// </summary>
        public ObservableCollection<string> ErrorLogs
        {
            get
            {
                errorLogs = errorLogs ?? new ObservableCollection<string>((Mvx.IoCProvider.Resolve<IFileService>().GetFilesOfDirectory(Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath, ".log")));
                return errorLogs;
            }
        }

        private MvxCommand sendErrorLogs;
        /// <summary>
        /// Created on first read and reused afterwards, and it runs OnSendErrorLogs.
        /// </summary>
        public System.Windows.Input.ICommand SendErrorLogs
        {
            get
            {
                sendErrorLogs = sendErrorLogs ?? new MvxCommand(OnSendErrorLogs);
                return sendErrorLogs;
            }
        }
        /// <summary>
        /// Packs the files listed in ErrorLogs into a zip in the logging directory and opens the
        /// system share sheet for it. The zip name is the app title with spaces turned into
        /// underscores, then "ErrorLog", the date and ".zip". Entries are passed as bare file names
        /// by stripping the directory and slashes. Sharing happens only when CreateZipFile reports
        /// success, and a failure reruns everything, including zip creation.
        /// </summary>
        public async void OnSendErrorLogs()
        {
            try
            {
                var errorLogs = Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs;
                string errorLogDirectory = Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath;
                var zipPath = Mvx.IoCProvider.Resolve<IAppService>().AppTitle.Replace(" ", "_") + "ErrorLog" + DateTime.Now.ToString("yyyy_MM_dd") + ".zip";

                if (Mvx.IoCProvider.Resolve<IFileService>().CreateZipFile(errorLogDirectory, zipPath, errorLogDirectory, errorLogs.Select(r => r.Replace(errorLogDirectory, "").Replace("/", "").Replace("\\", "")).ToList()))
                {
                    var finalFilePath = Path.Combine(errorLogDirectory, zipPath);
                    await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest
                    {
                        Title = "Share",
                        File = new Xamarin.Essentials.ShareFile(finalFilePath)
                    });
                }


            }
            catch (Exception e)
            {
                if (tries.ContainsKey(nameof(OnSendErrorLogs)) == false || tries[nameof(OnSendErrorLogs)] < maxTries)
                {
                    if (tries.ContainsKey(nameof(OnSendErrorLogs)) == false)
                        tries.Add(nameof(OnSendErrorLogs), 0);
                    else tries[nameof(OnSendErrorLogs)]++;
                    OnSendErrorLogs();
                }
            }
        }
        /// <summary>
        /// Has no catch, so a failure here reaches the caller, which for ErrorHandling triggers
        /// that method's retry.
        /// </summary>
        public void CreateCrashFile()
        {

            var fileService = Mvx.IoCProvider.Resolve<IFileService>();

            fileService.CreateCrashFile();

        }
    }
}
