using System;
using MvvmCross;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Core.ApplicationObjects
{
    /// <summary>
    /// Carries the outcome of an operation. A new instance means success, with KEIN_FEHLER, empty
    /// messages and a default Result.
    /// </summary>
    public class TaskResult<TResult> : BaseResult
    {
        public TaskResult()
            : this(true)
        {
        }

        /// <summary>
        /// With success false, ErrorCode still stays KEIN_FEHLER until SetError or SetException
        /// changes it.
        /// </summary>
        public TaskResult(bool success)
        {
            Exception = null;
            Success = success;
            ErrorMessage = "";
            ResultMessage = "";
            ErrorCode = ErrorCode.KEIN_FEHLER;
            Result = default(TResult);
        }

        /// <summary>
        ///     Der entsprechende TaskResult Wert wird mit den gegebenen Werten gesetzt.
        /// </summary>
        public void SetException(Exception exception)
        {
            Exception = exception;
            Success = false;
            ErrorCode = ErrorCode.UNHANDLED_EXCEPTION;
        }

        /// <summary>
        ///     Der entsprechende TaskResult Wert wird mit den gegebenen Werten gesetzt.
        /// </summary>
        public void SetResult(TResult data, bool success = true, Exception exception = null)
        {
            // ErrorCode and ErrorMessage stay untouched, so a result set after an error keeps the
            // earlier code.
            Result = data;
            Success = success;
            Exception = exception;
        }

        /// <summary>
        ///     Der entsprechende TaskResult Wert wird mit den gegebenen Werten gesetzt.
        /// </summary>
        public void SetResult(TResult data, string message, bool success = true, Exception exception = null)
        {
            Result = data;
            ResultMessage = message;
            Success = success;
            Exception = exception;
        }

        /// <summary>
        ///     Der entsprechende TaskResult Wert wird mit den gegebenen Werten gesetzt.
        /// </summary>
        public void SetMessage(string message, bool success = true, Exception exception = null)
        {
            ResultMessage = message;
            Success = success;
            Exception = exception;
        }

        /// <summary>
        /// The previous ErrorMessage is kept. Only the code, the exception and the failure flag
        /// change.
        /// </summary>
        public void SetError(ErrorCode code, Exception exception)
        {
            ErrorCode = code;
            Exception = exception;
            Success = false;
        }

        /// <summary>
        ///     Der entsprechende TaskResult Wert wird mit den gegebenen Werten gesetzt.
        /// </summary>
        public void SetError(BaseResult taskResult, string stackTrace = "")
        {
            // Copies only the code and the message from the other result. Its Exception is
            // replaced by a new TaskResultDefaultException carrying the given stack trace.
            ErrorCode = taskResult.ErrorCode;
            ErrorMessage = taskResult.ErrorMessage;
            Exception = new TaskResultDefaultException(taskResult.ErrorMessage, stackTrace);
            Success = false;
        }

        /// <summary>
        ///     Der entsprechende TaskResult Wert wird mit den gegebenen Werten gesetzt.
        /// </summary>
        public void SetError(ErrorCode code, Exception exception, string message)
        {
            ErrorCode = code;
            Exception = exception;
            ErrorMessage = message;
            Success = false;
        }

        /// <summary>
        ///     Der entsprechende TaskResult Wert wird mit den gegebenen Werten gesetzt. (Die stackTrace wird von der position an
        ///     der der Fehler geworfen wurde übernommen. [In Zusammenarbeit mit der TaskResultExtension des IExceptionHandler
        ///     möglich])
        /// </summary>
        public void SetError(ErrorCode code, string message = "", string stackTrace = "")
        {
            // Only an exactly empty trace triggers the lookup from the handler; a null trace is
            // kept as it is.
            if (stackTrace == "")
                stackTrace = Mvx.IoCProvider.Resolve<IExceptionHandler>().StackTrace;

            // When no message is given, the caption text looked up for the code is used.
            if (string.IsNullOrEmpty(message))
            {
                message = CaptionsManager.Instance.GetErrorMessage(code);
            }

            ErrorCode = code;
            ErrorMessage = message;
            Exception = new TaskResultDefaultException(message, stackTrace);
            Success = false;
        }

        /// <summary>
        /// The private setter means Result changes only through SetResult.
        /// </summary>
        public TResult Result { get; private set; }

        #region KONVERTIEREN

        public static implicit operator TaskResult<TResult>(TaskResult<object> v)
        {
            try
            {
                // Copies the Result only on an exact type match. A null Result counts as a mismatch.
                // For example, a List<int> Result does not convert to TaskResult<IList<int>>.
                if (v.Result != null && typeof(TResult) == v.Result.GetType())
                {
                    // ResultMessage is not carried over.
                    return new TaskResult<TResult>
                    {
                        ErrorCode = v.ErrorCode,
                        ErrorMessage = v.ErrorMessage,
                        Exception = v.Exception,
                        Success = v.Success,
                        Result = (TResult)v.Result
                    };
                }

                // On a mismatch the source's state is kept, with a default Result.
                return new TaskResult<TResult>
                {
                    ErrorCode = v.ErrorCode,
                    ErrorMessage = v.ErrorMessage,
                    Exception = v.Exception,
                    Success = v.Success
                };
            }
            catch (Exception)
            {
                return new TaskResult<TResult>();
            }
        }

        public static implicit operator TaskResult<object>(TaskResult<TResult> v)
        {
            try
            {
                // Everything except ResultMessage is copied, and value-type results are boxed.
                return new TaskResult<object>
                {
                    ErrorCode = v.ErrorCode,
                    ErrorMessage = v.ErrorMessage,
                    Exception = v.Exception,
                    Success = v.Success,
                    Result = v.Result
                };
            }
            catch (Exception)
            {
                return new TaskResult<object>();
            }
        }

        #endregion
    }
}
