using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using System;

namespace Tortenix.Core
{
    public class BaseResult
    {
        public ErrorCode ErrorCode { get; protected set; }

        // Message can be used for UI Captions or Message from server
        // For UI Captions withing the services use the CaptionManager
        // Note: Mainly for TaskResult Results
        public string ResultMessage { get; set; }

        // Error Message will be filled by the specific Services if any additional information with the Result is needed
        public string ErrorMessage { get; set; }

        private Exception exception = null;

        /// <summary>
        /// The null check returns the same value as the field, so this getter always yields the
        /// stored exception or null.
        /// </summary>
        public Exception Exception {
            get { 
                if (exception == null)
                {
                    return null;
                }
                 return exception; }
            protected set { exception = value; }
        }

        /// <summary>
        /// Defaults to false, so a result nobody sets reads as failed.
        /// </summary>
        public bool Success { get; protected set;  }

        public BaseResult() {
            // The default is KEIN_FEHLER (0).
            ErrorCode = default(ErrorCode);
        }
    }
}
