/*
 * Wraps a shared sync HTTP client in task-returning calls that report success or failure through a
 * TaskResult instead of throwing. Most methods follow one pattern: create a result and a
 * TaskCompletionSource, register a cancellation callback that marks the result TASK_TIMEOUT and
 * completes the source, then start background work that makes sure the shared client exists,
 * awaits one client call and completes the source with its answer. Whichever of cancellation or
 * the server answer reaches TrySetResult first decides the returned value. ValidateUserData and
 * Check2FACode re-point the shared client at a caller-given website, and later calls reuse that
 * client as it is.
 */
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Network.Synchronization;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tortenix.Shared.Services
{
  /// <summary>
  /// Client for the sync server. Every call lazily creates one shared TortenixSyncHttpClient, and
  /// each call's returned task can be completed either by the server's answer or by cancellation.
  /// </summary>
  public class SyncRestClientService : ISyncClientService
  {
    /// <summary>
    /// Appended by InitTortenixSyncHttpClient to whatever server URL it gets, so the client's base
    /// URL is always the server URL followed directly by this path with no separator added.
    /// </summary>
    public static string SyncEndPointPath { get; } = "/Areas/Synchronisation/WcfService/Synchronisation.svc/REST/";

    /// <summary>
    /// Null until the first call that needs it. After that one instance is shared by every method,
    /// and changing its ServerBaseUrl changes the target of all later calls.
    /// </summary>
    private TortenixSyncHttpClient _tortenixSyncHttpClient;
    /// <summary>
    /// Only TaskResultHandling and CheckServerVersion use this field. ValidateUserData and
    /// Check2FACode declare a local taskResult that hides it.
    /// </summary>
    TaskResult<bool> taskResult = new TaskResult<bool>();

    public SyncRestClientService()
    {
    }


    #region private

    /// <summary>
    /// Hands the field to the IExceptionHandler resolved from the MvvmCross IoC container, passing
    /// the display and rethrow options through unchanged.
    /// </summary>
    void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
    {
      MvvmCross.Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
      // A fresh instance replaces the handled one, so errors already reported are not carried into
      // the next use of the field.
      taskResult = new TaskResult<bool>();
    }

    #endregion

    /// <summary>
    /// The caller gets tcs.Task, not the task from StartNew, so it waits for either the report text
    /// or the timeout result, whichever completes the source first.
    /// </summary>
    public Task<TaskResult<string>> GetReportAsync(string username, string password, string checklistsIdServer, CancellationToken cancelToken)
    {
      TaskResult<string> result = new TaskResult<string>();
      var tcs = new TaskCompletionSource<TaskResult<string>>();
      // If the token is already cancelled, Register runs the callback at once, so the returned
      // task is complete with TASK_TIMEOUT before any work starts.
      cancelToken.Register(() =>
      {
        // result is a captured variable shared with the lambda below. After the server call
        // assigns a new object to it, a late cancellation marks that new object instead, while
        // TrySetResult on the finished source does nothing.
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      // Passing cancelToken here only stops the work from being scheduled if the token is already
      // cancelled. An await that is already running is not interrupted by it.
      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        // The client is created once and then reused. InitTortenixSyncHttpClient is only reached
        // when no client exists yet, so an existing client keeps whatever base URL it was last
        // given.
        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          try
          {
            // checklistsIdServer is forwarded unchanged to GetPruefbericht. Any exception from the
            // call is turned into an OTHER_ERROR result by the catch below.
            result = await _tortenixSyncHttpClient.GetPruefbericht(username, password, checklistsIdServer);
          }
          catch (Exception ex)
          {
            result.SetError(ErrorCode.OTHER_ERROR, ex);
          }
          // TrySetResult is used because the cancellation callback may have completed the source
          // already. In that case this call returns false and the timeout result stays.
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;

    }

    /// <summary>
    /// Same pattern as GetReportAsync. It uploads data for the given sync server id and passes
    /// false as the last argument of the client call.
    /// </summary>
    public Task<TaskResult<string>> WriteOfflineDatenServiceSendData(string username, string password, string clientName, string data, int idSyncServer, CancellationToken cancelToken)
    {
      TaskResult<string> result = new TaskResult<string>();
      var tcs = new TaskCompletionSource<TaskResult<string>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          try
          {
            // An exception here is caught below and stored on result as OTHER_ERROR before the
            // source is completed.
            result = await _tortenixSyncHttpClient.WriteOfflineDatenServiceSendRestData(username, password, clientName, data, idSyncServer, false);
          }
          catch (Exception ex)
          {
            result.SetError(ErrorCode.OTHER_ERROR, ex);
          }
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;
    }
    /// <summary>
    /// Same pattern as GetReportAsync, but the client call has no try/catch around it.
    /// </summary>
    public Task<TaskResult<string>> WriteOfflineDatenServiceEnd(string username, string password, string clientName, int idSyncServer, CancellationToken cancelToken)
    {
      TaskResult<string> result = new TaskResult<string>();
      var tcs = new TaskCompletionSource<TaskResult<string>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          // The client's answer replaces result as a whole, including any error state it carries.
          result = await _tortenixSyncHttpClient.WriteOfflineDatenServiceEnd(username, password, clientName, idSyncServer);
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;
    }
    /// <summary>
    /// Same flow as WriteOfflineDatenServiceEnd, but it calls the client's
    /// WriteOfflineDatenServiceEndNew variant with the same arguments.
    /// </summary>
    public Task<TaskResult<string>> WriteOfflineDatenServiceEndNew(string username, string password, string clientName, int idSyncServer, CancellationToken cancelToken)
    {
      TaskResult<string> result = new TaskResult<string>();
      var tcs = new TaskCompletionSource<TaskResult<string>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          result = await _tortenixSyncHttpClient.WriteOfflineDatenServiceEndNew(username, password, clientName, idSyncServer);
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;
    }

    /// <summary>
    /// Same pattern as WriteOfflineDatenServiceEnd. It sends only the credentials and returns the
    /// server's text answer.
    /// </summary>
    public Task<TaskResult<string>> GetProgrammVersionAsync(string username, string password, CancellationToken cancelToken)
    {
      TaskResult<string> result = new TaskResult<string>();
      var tcs = new TaskCompletionSource<TaskResult<string>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          result = await _tortenixSyncHttpClient.GetProgrammVersion(username, password);
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;
    }
    /// <summary>
    /// PC name , syncArt
    /// </summary>
    public Task<TaskResult<int>> OfflineDatenServiceInit(string username, string passwort, string clientPcName, int syncArt, DateTime letzteSynchronisation, string prueflistennummerBereitsVorhandenMitDatum, string idFilialStringBeiPrueflistenSyncZuClient, bool vergangenheitDerFilialenImportieren, bool letzteTortenixChecklistenSynchronisieren, bool riskManChecklistenSynchronisieren, bool unbearbeiteteChecklistenSynchronisieren, CancellationToken cancelToken)
    {
      // Every filter flag, the last sync time and the two strings are forwarded unchanged. The
      // constant 2 is appended as the last argument of the client call.
      TaskResult<int> result = new TaskResult<int>();
      var tcs = new TaskCompletionSource<TaskResult<int>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      // Task.Run unwraps the async lambda. The try/catch writes the exception to the trace
      // and completes tcs with an error result.
      Task.Run(async () =>
      {
        try
        {
          var clientReady = false;

          if (_tortenixSyncHttpClient == null)
          {
            clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
          }
          else
          {
            clientReady = true;
          }

          if (clientReady)
          {
            result = await _tortenixSyncHttpClient.OfflineDatenServiceInitRest(username, passwort, clientPcName, syncArt, letzteSynchronisation, prueflistennummerBereitsVorhandenMitDatum, idFilialStringBeiPrueflistenSyncZuClient, vergangenheitDerFilialenImportieren, letzteTortenixChecklistenSynchronisieren, riskManChecklistenSynchronisieren, unbearbeiteteChecklistenSynchronisieren, 2);
            tcs.TrySetResult(result);
          }
          else
          {
            result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
          }
        }
        catch (Exception ex)
        {
          // The full exception text is written to the trace before the exception is stored on the
          // result, so it is logged even if the caller only checks the error code.
          Tortenix.Core.Utils.Trace.Info(ex.ToString());
          result.SetError(ErrorCode.OTHER_ERROR, ex);
          tcs.TrySetResult(result);
        }

      }, cancelToken);

      return tcs.Task;
    }

    /// <summary>
    /// Like OfflineDatenServiceInit but with only four inputs and a typed SyncInitDatenResponse
    /// result. It also passes the constant 2 to the client.
    /// </summary>
    public Task<TaskResult<SyncInitDatenResponse>> OfflineDatenServiceInitNeu(string username, string passwort, string clientPcName, int syncArt, CancellationToken cancelToken)
    {
      TaskResult<SyncInitDatenResponse> result = new TaskResult<SyncInitDatenResponse>();
      var tcs = new TaskCompletionSource<TaskResult<SyncInitDatenResponse>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      // As in OfflineDatenServiceInit, Task.Run unwraps the async lambda. Failures in client
      // creation or in the call reach the catch below.
      Task.Run(async () =>
      {
        try
        {
          var clientReady = false;

          if (_tortenixSyncHttpClient == null)
          {
            clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
          }
          else
          {
            clientReady = true;
          }

          if (clientReady)
          {
            result = await _tortenixSyncHttpClient.OfflineDatenServiceInitRestNew(username, passwort, clientPcName, syncArt, 2);
            tcs.TrySetResult(result);
          }
          else
          {
            result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
          }
        }
        catch (Exception ex)
        {
          Tortenix.Core.Utils.Trace.Info(ex.ToString());
          result.SetError(ErrorCode.OTHER_ERROR, ex);
          tcs.TrySetResult(result);
        }

      }, cancelToken);

      return tcs.Task;
    }

    /// <summary>
    /// startposition, idSyncServer and anzahlByte are passed to the client as given. This method
    /// does no range check on them.
    /// </summary>
    public Task<TaskResult<GetOfflineDatenRestServiceResult>> GetOfflineDatenService(string username, string password, int startposition, string clientPcName, int idSyncServer, int anzahlByte, CancellationToken cancelToken)
    {
      TaskResult<GetOfflineDatenRestServiceResult> result = new TaskResult<GetOfflineDatenRestServiceResult>();
      var tcs = new TaskCompletionSource<TaskResult<GetOfflineDatenRestServiceResult>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });

      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          try
          {
            result = await _tortenixSyncHttpClient.GetOfflineDatenRestService(username, password, startposition, clientPcName, idSyncServer, anzahlByte);
          }
          catch (Exception ex)
          {
            result.SetError(ErrorCode.OTHER_ERROR, ex);
          }
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;
    }

    /// <summary>
    /// Unlike the methods above there is no TaskCompletionSource. The method awaits CheckBenutzer
    /// directly, so cancelling the token only marks the local result and does not end the wait.
    /// </summary>
    public async Task<TaskResult<GetCheckBenutzerResponse>> ValidateUserData(string website, string username, string password, CancellationToken cancelToken)
    {
      TaskResult<GetCheckBenutzerResponse> taskResult = new TaskResult<GetCheckBenutzerResponse>();
      cancelToken.Register(() =>
      {
        taskResult.SetError(ErrorCode.TASK_TIMEOUT, "", "");
      });

      // This points the shared client at the given website's sync endpoint. Every later call from
      // any method goes there until something re-points it.
      if (!InitTortenixSyncHttpClient(website))
      {
        taskResult.SetError(ErrorCode.INVALID_SERVER_URL, "", "");
      }

      try
      {

        var clientReady = false;

        // After the call above the client is non-null, so this branch always sets clientReady to true.
        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          // The server's answer replaces the local result object as a whole.
          taskResult = await _tortenixSyncHttpClient.CheckBenutzer(username, password);
        }
        else
        {
          taskResult.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }

      }
      catch (Exception ex)
      {
        // Exceptions from the client call, including network failures, come back as an OTHER_ERROR
        // result instead of being thrown.
        taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
      }

      return taskResult;



    }


    /// <summary>
    /// Same pattern as GetProgrammVersionAsync, but the server's answer is a DateTime result.
    /// </summary>
    public Task<TaskResult<DateTime>> GetDatumSyncEmpfehlung(string username, string password, CancellationToken cancelToken)
    {
      TaskResult<DateTime> result = new TaskResult<DateTime>();
      var tcs = new TaskCompletionSource<TaskResult<DateTime>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          result = await _tortenixSyncHttpClient.GetDatumSyncEmpfehlung(username, password);
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;
    }


    /// <summary>
    /// Only username is sent to the client's ResetPassword. The request goes to whatever base URL
    /// the shared client currently holds.
    /// </summary>
    public Task<TaskResult<GetPasswortResetResponse>> ResetPassword(string website, string username, CancellationToken cancelToken)
    {
      TaskResult<GetPasswortResetResponse> result = new TaskResult<GetPasswortResetResponse>();
      var tcs = new TaskCompletionSource<TaskResult<GetPasswortResetResponse>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });

      Task.Factory.StartNew(async () =>
        {
          var clientReady = false;

          if (_tortenixSyncHttpClient == null)
          {
            clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
          }
          else
          {
            clientReady = true;
          }

          if (clientReady)
          {
            // As with the other calls without a try/catch, the client's answer is passed on as it
            // is.
            result = await _tortenixSyncHttpClient.ResetPassword(username);
            tcs.TrySetResult(result);
          }
          else
          {
            result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
          }
        }, cancelToken);

      return tcs.Task;
    }


    /// <summary>
    /// Forwards the old and new password to the client's ChangePasswort. Like ResetPassword, it
    /// uses the client's current base URL.
    /// </summary>
    public Task<TaskResult<int>> SetNewPassword(string website, string username, string passwortOld, string passwortdNew, CancellationToken cancelToken)
    {
      TaskResult<int> result = new TaskResult<int>();
      var tcs = new TaskCompletionSource<TaskResult<int>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });

      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }
        if (clientReady)
        {
          result = await _tortenixSyncHttpClient.ChangePasswort(username, passwortOld, passwortdNew);
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;
    }

    

    /// <summary>
    /// The request object is forwarded without change or checks.
    /// </summary>
    public Task<TaskResult<string>> SendEMail(SendEMailRequest request, CancellationToken cancelToken)
    {
      TaskResult<string> result = new TaskResult<string>();
      var tcs = new TaskCompletionSource<TaskResult<string>>();
      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });


      Task.Factory.StartNew(async () =>
      {
        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          result = await _tortenixSyncHttpClient.SendEMail(request);
          tcs.TrySetResult(result);
        }
        else
        {
          result.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }
      }, cancelToken);

      return tcs.Task;
    }

    /// <summary>
    /// This is the only method that checks for an empty server URL before doing any work.
    /// </summary>
    public Task<TaskResult<Version>> CheckServerVersion(CancellationToken cancelToken, string serverURL = "")
    {
      TaskResult<Version> result = new TaskResult<Version>();
      var tcs = new TaskCompletionSource<TaskResult<Version>>();
      // If both URLs are empty, the returned task is already complete with INVALID_SERVER_URL. No
      // cancellation callback is registered and no background work starts. Only the empty string
      // counts here, because a null value is not equal to "".
      if (AppSettings.ServerUrl == "" && serverURL == "")
      {
        result.SetError(ErrorCode.INVALID_SERVER_URL, "", "");
        tcs.TrySetResult(result);
        return tcs.Task;
      }

      cancelToken.Register(() =>
      {
        result.SetError(ErrorCode.TASK_TIMEOUT, "", "");
        tcs.TrySetResult(result);

      });

      Task.Factory.StartNew(async () =>
      {
        // Because of short-circuit evaluation, Init runs only when no client exists. An existing
        // client keeps its current base URL.
        if (_tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl))
        {
          try
          {
            // The URL is passed to the call explicitly, so serverURL never changes the client's
            // base URL. For example, serverURL "" with ServerUrl "S" gives "S/About/About/", while
            // serverURL "T" gives "T/About/About/" whatever ServerUrl holds.
            var url = (serverURL != ""?serverURL: AppSettings.ServerUrl) + "/About/About/";
            result = await _tortenixSyncHttpClient.CheckServerVersion(url);
            tcs.TrySetResult(result);
          }
          catch (Exception ex)
          {
            result.SetError(ErrorCode.OTHER_ERROR, ex);
            tcs.TrySetResult(result);
          }
        }
        else
        {
          taskResult.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }

      }, cancelToken);

      return tcs.Task;




    }

    /// <summary>
    /// Builds the endpoint by plain concatenation. With serverUrl "S", the client gets "S" followed
    /// directly by SyncEndPointPath.
    /// </summary>
    private bool InitTortenixSyncHttpClient(string serverUrl)
    {
      // On the first call a new client is created. On later calls the existing instance is changed
      // in place, which affects every method that shares it.
      if (_tortenixSyncHttpClient == null)
      {
        _tortenixSyncHttpClient = new TortenixSyncHttpClient(serverUrl + SyncEndPointPath);
      }
      else
      {
        _tortenixSyncHttpClient.ServerBaseUrl = serverUrl + SyncEndPointPath;
      }

      return _tortenixSyncHttpClient != null;
    }

    /// <summary>
    /// Follows the same flow as ValidateUserData, including re-pointing the shared client at
    /// website. It sends the code to the client's Check2FACode together with the credentials.
    /// </summary>
    public async Task<TaskResult<GetCheckBenutzerResponse>> Check2FACode(string website, string username, string password, string fACode, CancellationToken token)
    {
      TaskResult<GetCheckBenutzerResponse> taskResult = new TaskResult<GetCheckBenutzerResponse>();
      token.Register(() =>
      {
        taskResult.SetError(ErrorCode.TASK_TIMEOUT, "", "");
      });

      if (!InitTortenixSyncHttpClient(website))
      {
        taskResult.SetError(ErrorCode.INVALID_SERVER_URL, "", "");
      }

      try
      {

        var clientReady = false;

        if (_tortenixSyncHttpClient == null)
        {
          clientReady = InitTortenixSyncHttpClient(AppSettings.ServerUrl);
        }
        else
        {
          clientReady = true;
        }

        if (clientReady)
        {
          // The server's answer replaces the local result object. The method returns only after
          // this await finishes, even if the token is cancelled.
          taskResult = await _tortenixSyncHttpClient.Check2FACode(username, password, fACode);
        }
        else
        {
          taskResult.SetError(ErrorCode.OTHER_ERROR, "TortenixSyncClient konnte nicht initialisiert werden", "");
        }

      }
      catch (Exception ex)
      {
        // Exceptions from the client call are returned as an OTHER_ERROR result instead of being
        // thrown to the caller.
        taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
      }

      return taskResult;



    }
  }
}
