/*
 * Handles errors and TaskResult outcomes in one place: it shows message boxes, logs exceptions and
 * info messages, keeps error logs in an observable collection and exposes a command to send them.
 */
using System;
using System.Collections.ObjectModel;
using Tortenix.Core.ApplicationObjects;
using System.Windows.Input;

namespace Tortenix.Core.Services.Interfaces
{
    public interface IExceptionHandler
    {
        ICommand SendErrorLogs { get; }
        string StackTrace { get; }

        ObservableCollection<string> ErrorLogs { get; }

        /// <summary>
        /// When the argument's static type is Exception, overload resolution picks the Exception
        /// overload; any other argument goes to this object overload.
        /// </summary>
        void ErrorHandling(object exception);

        void ErrorHandling(Exception exception);

        void TaskResultHandling(TaskResult<object> taskResult, bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false);

        string TaskResultGenerateMessage(TaskResult<object> taskResult, bool printException = false);

        void ShowMessageBox(string message, bool confirm = false, Action okClicked = null, Action cancelClicked = null);

        void LogException(Exception exp);

        void LogInfo(string message, string detail = "");
        void LogInfo(string message, string detail, string username);
        
        void DeleteOldErrorLogs(DateTime startDate);

        void OnSendErrorLogs();
    }
}
