/*
 * An exception whose StackTrace is the string passed in. The one-argument form builds its message
 * from the "Error_Default" caption, a newline and a fixed suffix.
 */
using System;
using Tortenix.Core.UI;

namespace Tortenix.Core.Utils
{
    public class TaskResultDefaultException : Exception
    {
        public TaskResultDefaultException(string errorMessage, string stackTrace) : base (errorMessage)
        {
            if(!String.IsNullOrEmpty(stackTrace))
            {
                StackTrace = stackTrace;
            }
        }

        public TaskResultDefaultException(string stackTrace) : base (CaptionsManager.Instance.GetText("Error_Default") + Environment.NewLine +"TaskResult Default Exception")
        {
            if (!String.IsNullOrEmpty(stackTrace))
            {
                StackTrace = stackTrace;
            }
        }

        /// <summary>
        /// This get-only override hides the runtime trace, so it is null when the constructor
        /// received a null or empty string.
        /// </summary>
        public override string StackTrace { get; }
    }
}
