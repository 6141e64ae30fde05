/*
 * Reads the Android telephony device id as the device identifier. Any failure is logged as a
 * warning and the method returns null. After the read, GetIdentifier passes the shared TaskResult
 * to the exception handler, which resets it for the next call.
 */
using System;
using Android.Content;
using Android.Telephony;
using Tortenix.Core.Ressources;
using Tortenix.Core.Services.Interfaces;
using Android.Content.PM;
using Tortenix.Core.ApplicationObjects;
using Application = Android.App.Application;
using Exception = System.Exception;
using MvvmCross;
using Tortenix.Core.Utils;

namespace Tortenix.Shared.Services
{
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// Replaced with a fresh instance after every handling call, so results never carry over
        /// between calls.
        /// </summary>
        TaskResult<bool> taskResult = new TaskResult<bool>();
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false,
            Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, printException, showMessgeBox, confirm,
                okClicked, cancelClicked, rethrowException);
            // The reset happens after the handler returns, so the handler sees the result as it
            // stood at the time of the call.
            taskResult = new TaskResult<bool>();
        }

        public string GetIdentifier()
        {
            var telephonyManager = (TelephonyManager)Application.Context.GetSystemService(global::Android.Content.Context.TelephonyService);

            string deviceId = null;
            try
            {
                // Reading DeviceId can throw, for example a SecurityException when the phone-state
                // permission is missing. In that case deviceId stays null.
                deviceId = telephonyManager.DeviceId;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Warn(nameof(DeviceService), ex.ToString());
            }

            // The handler runs after the id is read.
            TaskResultHandling();

            return deviceId;
        }
    }
}
