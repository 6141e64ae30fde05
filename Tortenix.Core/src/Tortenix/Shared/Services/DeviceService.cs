/*
 * Implements IDeviceService. It keeps a TaskResult<bool> that is handed to the registered
 * IExceptionHandler and then replaced, and GetIdentifier returns an empty string.
 */
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Services.Interfaces;
using Xamarin.Essentials;

#pragma warning disable 1591

namespace Tortenix.Shared.Services
{
    /// <inheritdoc cref="IDeviceService" />
    public class DeviceService : IDeviceService
    {
        TaskResult<bool> taskResult = new TaskResult<bool>();

        void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false,
            System.Action okClicked = null, System.Action cancelClicked = null, bool rethrowException = false)
        {
            MvvmCross.Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, printException,
                showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            // Starting a fresh result after handling stops an already-reported outcome from being
            // handled again on the next call.
            taskResult = new TaskResult<bool>();
        }

        public string GetIdentifier()
        {
            return "";
        }
    }
}
