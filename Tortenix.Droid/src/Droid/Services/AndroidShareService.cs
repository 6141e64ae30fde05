/*
 * Shares one file through the Android chooser. It builds a content URI for the file via this
 * package's FileProvider, wraps an ACTION_SEND intent in a chooser, and starts it from the
 * application context. Success or the caught exception is recorded in a TaskResult, which is
 * passed to the resolved IExceptionHandler in both cases.
 */
using System;
using Tortenix.Core.Services.Interfaces;
using Android.Content;
using AndroidX.Core.Content;
using Tortenix.Core;
using MvvmCross;
using Tortenix.Core.Services;
using Tortenix.Core.ApplicationObjects;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Droid.Services
{
    public class AndroidShareService : IShareService
    {
        public void Share(string filePath, string filename, string title = "Teilen mit")
        {
            var taskResult = new TaskResult<bool>();
            try
            {
                var context = Android.App.Application.Context;
                // Path and name are joined with a slash; for example, "/data/files" and "a.pdf"
                // give "/data/files/a.pdf".
                var file = new Java.IO.File(filePath + "/" + filename);
                var uri = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", file);
                var intent = new Intent();
                // SetFlags replaces the whole flag set instead of adding to it. NewTask is needed
                // because the activity is started from the application context rather than from an
                // activity.
                intent.SetFlags(ActivityFlags.ClearTop);
                intent.SetFlags(ActivityFlags.NewTask);
                intent.SetAction(Intent.ActionSend);
                // The wildcard type lets any app that handles ACTION_SEND offer itself.
                intent.SetType("*/*");
                intent.PutExtra(Intent.ExtraStream, uri);
                // AddFlags keeps the flags already set and lets the receiving app read the content
                // URI.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);


                var chooserIntent = Intent.CreateChooser(intent, filename);
                chooserIntent.SetFlags(ActivityFlags.ClearTop);
                chooserIntent.SetFlags(ActivityFlags.NewTask);

                context.StartActivity(chooserIntent);
                taskResult.SetResult(true,true);
            }
            catch (System.Exception ex)
            {
                taskResult.SetError(ErrorCode.ShareService, ex, $"Datei konnte nicht geteilt werden {filename}");
            }

            var exceptionHandler = Mvx.IoCProvider.Resolve<IExceptionHandler>();
            exceptionHandler.TaskResultHandling(taskResult);
        }
    }
}
