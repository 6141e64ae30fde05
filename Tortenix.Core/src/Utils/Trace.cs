/*
 * Static logging entry points. The compiler fills the optional method and line parameters with the
 * calling member's name and line number. Both Error overloads assemble one text from the
 * exception, its inner exception, the app version taken from ISessionService and the caller's
 * position.
 */
using System;
using System.Collections;
using MvvmCross;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;

using System.Runtime.CompilerServices;

namespace Tortenix.Core.Utils
{
    public static class Trace
    {
        private const string Tag = "Tortenix";

        public static void Info(string message, [CallerMemberName] string method = "", [CallerLineNumber] int line = 0, params object[] args)
        {
        }

        public static void Warn(string message, Exception e = null, [CallerMemberName] string method = "",
            [CallerLineNumber] int line = 0, params object[] args)
        {
        }

        public static void Error(string message = "", Exception e = null, [CallerMemberName] string method = "",
            [CallerLineNumber] int line = 0, params object[] args)
        {
            // Called with no arguments, message keeps its default "" and e stays null, so the
            // method returns at once.
            if (e == null && message == "")
            {
                return;
            }
            
            // Wenn die Exception null ist, erstelle eine Exception mit der Nachricht
            e = e ?? new Exception(message);

            // When only a message was given, the wrapping exception repeats it, so "disk full"
            // becomes "disk fullSystem.Exception: disk full".
            message = message + e;
            message = message + "\n\nInnerException: " + e.InnerException?.ToString();
            // Resolves ISessionService from the MvvmCross container on every call, so the service
            // must already be registered there.
            message = message + "\n\nApp Version: " + Mvx.IoCProvider.Resolve<ISessionService>().AppVersion;
            message = message + string.Format("Methode: {0} Zeile: {1}", method, line);
        }

        /// <summary>
        /// A call with only an Exception argument binds to this overload rather than to the
        /// string-first one.
        /// </summary>
        public static void Error(Exception e, [CallerMemberName] string method = "",
            [CallerLineNumber] int line = 0)
        {
            if (e == null)
            {
                return;
            }

            string message = e.ToString();

            message = message + "\n\nInnerException: " + e.InnerException?.ToString();

           
            message = message + "\n\nApp Version: " + Mvx.IoCProvider.Resolve<ISessionService>().AppVersion + " ";
            message = message + string.Format("Methode: {0} Zeile: {1}", method, line);
            foreach (DictionaryEntry entry in e.Data)
            {
            }
        }
    }
}
