/*
 * Exposes the sync server operations (reports, offline data upload and download, user checks,
 * passwords, e-mail, server version) as cancellable tasks over one shared HTTP client. Most
 * methods pair a TaskCompletionSource with a cancel registration and a background delegate, and
 * whichever calls TrySetResult first sets the result the caller sees. Every path reaches the
 * server through InitTortenixSyncHttpClient, which creates the shared client or re-points it.
 * ValidateUserData and Check2FACode re-point it to the website they are given, so later calls from
 * any method go to that server until it is re-pointed again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Network.Synchronization;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Shared.Services;

/// <summary>
/// Implements ISyncClientService over one shared TortenixSyncHttpClient. Each public call resolves to
/// a TaskResult, and a failure or cancel is reported as an ErrorCode on that result.
/// </summary>
public class SyncRestClientService : ISyncClientService
{
	/// <summary>
	/// Created lazily by InitTortenixSyncHttpClient and reused by every method. Whichever call
	/// re-points it last decides which server the following calls reach.
	/// </summary>
	private TortenixSyncHttpClient _tortenixSyncHttpClient;

	/// <summary>
	/// Shared result that TaskResultHandling hands to the exception handler. It is an instance
	/// field, unlike the per-call locals the public methods build.
	/// </summary>
	private TaskResult<bool> taskResult = new TaskResult<bool>();

	/// <summary>
	/// Appended to every server URL in InitTortenixSyncHttpClient, so the client's base address is
	/// the server root followed by this REST path.
	/// </summary>
	public static string SyncEndPointPath { get; } = "/Areas/Synchronisation/WcfService/Synchronisation.svc/REST/";

	/// <summary>
	/// Resolves IExceptionHandler from the MvvmCross container on each call and forwards the shared
	/// taskResult with the display and confirmation options unchanged.
	/// </summary>
	private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
	{
		((IExceptionHandler)Mvx.IoCProvider.Resolve<IExceptionHandler>()).TaskResultHandling((TaskResult<object>)(object)taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
		// Swapping in a new instance means the next handling does not see errors set on the result
		// that was just reported.
		taskResult = new TaskResult<bool>();
	}

	/// <summary>
	/// Shows the pattern most public methods repeat. The caller gets tcs.Task, not the worker task,
	/// and the first of the cancel callback and the worker that calls TrySetResult decides the
	/// result. A cancel that comes later is ignored, and so is a server reply that arrives after a
	/// cancel.
	/// </summary>
	public Task<TaskResult<string>> GetReportAsync(string username, string password, string checklistsIdServer, CancellationToken cancelToken)
	{
		TaskResult<string> result = new TaskResult<string>();
		TaskCompletionSource<TaskResult<string>> tcs = new TaskCompletionSource<TaskResult<string>>();
		// If the token is already cancelled, Register runs this callback at once, so the returned
		// task is complete with ActionWasCanceled before any work starts.
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		// The async delegate makes StartNew return a Task<Task>. It is discarded and the caller
		// observes only tcs.Task. Passing cancelToken keeps the delegate from starting when the
		// token is already cancelled.
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			// The short-circuit initialises only when the field is null, and then uses
			// AppSettings.ServerUrl. An existing client keeps whatever base URL it was last given,
			// which may be a website set by ValidateUserData or Check2FACode.
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				// The awaited server result replaces the local, so a cancel firing after this
				// point would mark the server's result object, though tcs is already complete by
				// then.
				result = await _tortenixSyncHttpClient.GetPruefbericht(username, password, checklistsIdServer);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Same flow as GetReportAsync. It forwards the data payload, client name and idSyncServer,
	/// plus a fixed false as the last argument.
	/// </summary>
	public Task<TaskResult<string>> WriteOfflineDatenServiceSendData(string username, string password, string clientName, string data, int idSyncServer, CancellationToken cancelToken)
	{
		TaskResult<string> result = new TaskResult<string>();
		TaskCompletionSource<TaskResult<string>> tcs = new TaskCompletionSource<TaskResult<string>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.WriteOfflineDatenServiceSendRestData(username, password, clientName, data, idSyncServer, false);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Same flow as GetReportAsync, calling the client's WriteOfflineDatenServiceEnd with the sync
	/// id.
	/// </summary>
	public Task<TaskResult<string>> WriteOfflineDatenServiceEnd(string username, string password, string clientName, int idSyncServer, CancellationToken cancelToken)
	{
		TaskResult<string> result = new TaskResult<string>();
		TaskCompletionSource<TaskResult<string>> tcs = new TaskCompletionSource<TaskResult<string>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.WriteOfflineDatenServiceEnd(username, password, clientName, idSyncServer);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Same as WriteOfflineDatenServiceEnd except for the client method called.
	/// </summary>
	public Task<TaskResult<string>> WriteOfflineDatenServiceEndNew(string username, string password, string clientName, int idSyncServer, CancellationToken cancelToken)
	{
		TaskResult<string> result = new TaskResult<string>();
		TaskCompletionSource<TaskResult<string>> tcs = new TaskCompletionSource<TaskResult<string>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.WriteOfflineDatenServiceEndNew(username, password, clientName, idSyncServer);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Same cancel and worker flow, passing only the credentials to GetProgrammVersion.
	/// </summary>
	public Task<TaskResult<string>> GetProgrammVersionAsync(string username, string password, CancellationToken cancelToken)
	{
		TaskResult<string> result = new TaskResult<string>();
		TaskCompletionSource<TaskResult<string>> tcs = new TaskCompletionSource<TaskResult<string>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.GetProgrammVersion(username, password);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Unlike the StartNew methods, this one wraps its work in try/catch, so a throw from init or
	/// the request still completes tcs with an error.
	/// </summary>
	public Task<TaskResult<int>> OfflineDatenServiceInit(string username, string passwort, string clientPcName, int syncArt, DateTime letzteSynchronisation, string prueflistennummerBereitsVorhandenMitDatum, string idFilialStringBeiPrueflistenSyncZuClient, bool vergangenheitDerFilialenImportieren, bool letzteTortenixChecklistenSynchronisieren, bool riskManChecklistenSynchronisieren, bool unbearbeiteteChecklistenSynchronisieren, CancellationToken cancelToken)
	{
		TaskResult<int> result = new TaskResult<int>();
		TaskCompletionSource<TaskResult<int>> tcs = new TaskCompletionSource<TaskResult<int>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		// Task.Run unwraps the async delegate. Exceptions from init or the request are caught
		// below, traced and reported on the result.
		_ = Task.Run(async delegate
		{
			try
			{
				bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
				if (initialized)
				{
					// All sync flags pass through unchanged, together with a fixed trailing
					// argument of 2.
					result = await _tortenixSyncHttpClient.OfflineDatenServiceInitRest(username, passwort, clientPcName, syncArt, letzteSynchronisation, prueflistennummerBereitsVorhandenMitDatum, idFilialStringBeiPrueflistenSyncZuClient, vergangenheitDerFilialenImportieren, letzteTortenixChecklistenSynchronisieren, riskManChecklistenSynchronisieren, unbearbeiteteChecklistenSynchronisieren, 2);
					tcs.TrySetResult(result);
					// Returning here skips the no-client error set after the if block.
					return;
				}
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
			catch (Exception ex)
			{
				// A thrown exception is logged with the method name and completes tcs with an error.
				Trace.Info(ex.ToString(), "OfflineDatenServiceInit", 309);
				// Every exception type is reported as NetworkNoInternetConnection, with the
				// exception attached to the result.
				result.SetError(ErrorCode.NetworkNoInternetConnection, ex);
				tcs.TrySetResult(result);
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Same structure as OfflineDatenServiceInit, but it sends only the credentials, client name
	/// and sync kind, and it yields a SyncInitDatenResponse instead of an int.
	/// </summary>
	public Task<TaskResult<SyncInitDatenResponse>> OfflineDatenServiceInitNeu(string username, string passwort, string clientPcName, int syncArt, CancellationToken cancelToken)
	{
		TaskResult<SyncInitDatenResponse> result = new TaskResult<SyncInitDatenResponse>();
		TaskCompletionSource<TaskResult<SyncInitDatenResponse>> tcs = new TaskCompletionSource<TaskResult<SyncInitDatenResponse>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Run(async delegate
		{
			try
			{
				bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
				if (initialized)
				{
					// The same fixed trailing argument of 2 as in OfflineDatenServiceInit.
					result = await _tortenixSyncHttpClient.OfflineDatenServiceInitRestNew(username, passwort, clientPcName, syncArt, 2);
					tcs.TrySetResult(result);
					return;
				}
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
			catch (Exception ex)
			{
				// The trace names this method, so log entries can be told apart from those of
				// OfflineDatenServiceInit.
				Trace.Info(ex.ToString(), "OfflineDatenServiceInitNeu", 352);
				result.SetError(ErrorCode.NetworkNoInternetConnection, ex);
				tcs.TrySetResult(result);
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Same StartNew flow, forwarding startposition and anzahlByte unchanged to
	/// GetOfflineDatenRestService.
	/// </summary>
	public Task<TaskResult<GetOfflineDatenRestServiceResult>> GetOfflineDatenService(string username, string password, int startposition, string clientPcName, int idSyncServer, int anzahlByte, CancellationToken cancelToken)
	{
		TaskResult<GetOfflineDatenRestServiceResult> result = new TaskResult<GetOfflineDatenRestServiceResult>();
		TaskCompletionSource<TaskResult<GetOfflineDatenRestServiceResult>> tcs = new TaskCompletionSource<TaskResult<GetOfflineDatenRestServiceResult>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.GetOfflineDatenRestService(username, password, startposition, clientPcName, idSyncServer, anzahlByte);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Runs as a plain async method with no TaskCompletionSource, so the caller waits for the
	/// request itself. Cancellation does not end the await. The callback only sets
	/// ActionWasCanceled on the result object held at that moment.
	/// </summary>
	public async Task<TaskResult<GetCheckBenutzerResponse>> ValidateUserData(string website, string username, string password, CancellationToken cancelToken)
	{
		TaskResult<GetCheckBenutzerResponse> taskResult = new TaskResult<GetCheckBenutzerResponse>();
		cancelToken.Register(delegate
		{
			taskResult.SetError(ErrorCode.ActionWasCanceled, "", "");
		});
		// Points the shared client at website plus SyncEndPointPath. This changes the target of
		// every later call from any method until something re-points it.
		if (!InitTortenixSyncHttpClient(website))
		{
			taskResult.SetError(ErrorCode.Unknown, "", "");
		}
		try
		{
			// The client was just set, so the field is non-null here and AppSettings.ServerUrl is
			// not consulted.
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				// On a reply, the server's result object is returned and replaces the local that
				// the cancel callback refers to.
				taskResult = await _tortenixSyncHttpClient.CheckBenutzer(username, password);
				return taskResult;
			}
			taskResult.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
		}
		catch (Exception ex)
		{
			// Any exception from CheckBenutzer is reported as NetworkNoInternetConnection, with
			// the exception attached.
			taskResult.SetError(ErrorCode.NetworkNoInternetConnection, ex);
		}
		return taskResult;
	}

	/// <summary>
	/// Same StartNew flow, returning the DateTime result from GetDatumSyncEmpfehlung.
	/// </summary>
	public Task<TaskResult<DateTime>> GetDatumSyncEmpfehlung(string username, string password, CancellationToken cancelToken)
	{
		TaskResult<DateTime> result = new TaskResult<DateTime>();
		TaskCompletionSource<TaskResult<DateTime>> tcs = new TaskCompletionSource<TaskResult<DateTime>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.GetDatumSyncEmpfehlung(username, password);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// The request goes to the server the shared client currently points at, or to
	/// AppSettings.ServerUrl if no client exists yet. Only username is sent.
	/// </summary>
	public Task<TaskResult<GetPasswortResetResponse>> ResetPassword(string website, string username, CancellationToken cancelToken)
	{
		TaskResult<GetPasswortResetResponse> result = new TaskResult<GetPasswortResetResponse>();
		TaskCompletionSource<TaskResult<GetPasswortResetResponse>> tcs = new TaskCompletionSource<TaskResult<GetPasswortResetResponse>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.ResetPassword(username);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Follows the same routing as ResetPassword, sending the username with the old and new
	/// passwords.
	/// </summary>
	public Task<TaskResult<int>> SetNewPassword(string website, string username, string passwortOld, string passwortdNew, CancellationToken cancelToken)
	{
		TaskResult<int> result = new TaskResult<int>();
		TaskCompletionSource<TaskResult<int>> tcs = new TaskCompletionSource<TaskResult<int>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.ChangePasswort(username, passwortOld, passwortdNew);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Forwards the prepared request object unchanged to the client's SendEMail.
	/// </summary>
	public Task<TaskResult<string>> SendEMail(SendEMailRequest request, CancellationToken cancelToken)
	{
		TaskResult<string> result = new TaskResult<string>();
		TaskCompletionSource<TaskResult<string>> tcs = new TaskCompletionSource<TaskResult<string>>();
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				result = await _tortenixSyncHttpClient.SendEMail(request);
				tcs.TrySetResult(result);
			}
			else
			{
				result.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// If both the stored URL and the optional serverURL are empty, it returns at once with an
	/// Unknown error, before registering a cancel callback or starting work.
	/// </summary>
	public Task<TaskResult<Version>> CheckServerVersion(CancellationToken cancelToken, string serverURL = "")
	{
		TaskResult<Version> result = new TaskResult<Version>();
		TaskCompletionSource<TaskResult<Version>> tcs = new TaskCompletionSource<TaskResult<Version>>();
		if (AppSettings.ServerUrl == "" && serverURL == "")
		{
			result.SetError(ErrorCode.Unknown, "", "");
			tcs.TrySetResult(result);
			return tcs.Task;
		}
		cancelToken.Register(delegate
		{
			result.SetError(ErrorCode.ActionWasCanceled, "", "");
			tcs.TrySetResult(result);
		});
		_ = Task.Factory.StartNew<Task>(async delegate
		{
			// When no client exists yet, one is created for AppSettings.ServerUrl, even if
			// serverURL was given. The version request below is built from its own full URL
			// anyway.
			if (_tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl))
			{
				try
				{
					// A non-empty serverURL wins over AppSettings.ServerUrl. The target is that
					// URL followed by /About/About/, not the sync endpoint path.
					string serverUrl = ((serverURL != "") ? serverURL : AppSettings.ServerUrl) + "/About/About/";
					// The full URL is passed in directly, so the client's current ServerBaseUrl
					// does not decide where this request goes.
					result = await _tortenixSyncHttpClient.CheckServerVersion(serverUrl);
					tcs.TrySetResult(result);
				}
				catch (Exception)
				{
					throw;
				}
			}
			else
			{
				taskResult.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
			}
		}, cancelToken);
		return tcs.Task;
	}

	/// <summary>
	/// Creates the shared client on first use. Later calls set ServerBaseUrl on the same instance,
	/// so the re-point happens without creating a new client.
	/// </summary>
	private bool InitTortenixSyncHttpClient(string serverUrl)
	{
		if (_tortenixSyncHttpClient == null)
		{
			// The base URL is the given server URL with SyncEndPointPath appended. An empty
			// serverUrl leaves only the path.
			_tortenixSyncHttpClient = new TortenixSyncHttpClient(serverUrl + SyncEndPointPath);
		}
		else
		{
			((BaseHttp)_tortenixSyncHttpClient).ServerBaseUrl = serverUrl + SyncEndPointPath;
		}
		// Both branches leave the field non-null, so every return from this method reports true. A
		// failing constructor surfaces as an exception instead.
		return _tortenixSyncHttpClient != null;
	}

	/// <summary>
	/// Mirrors ValidateUserData: it re-points the shared client to website, awaits the request
	/// directly, and sends the code along with the credentials.
	/// </summary>
	public async Task<TaskResult<GetCheckBenutzerResponse>> Check2FACode(string website, string username, string password, string fACode, CancellationToken token)
	{
		TaskResult<GetCheckBenutzerResponse> taskResult = new TaskResult<GetCheckBenutzerResponse>();
		token.Register(delegate
		{
			taskResult.SetError(ErrorCode.ActionWasCanceled, "", "");
		});
		if (!InitTortenixSyncHttpClient(website))
		{
			taskResult.SetError(ErrorCode.Unknown, "", "");
		}
		try
		{
			// The re-point above has just set the field, so this check passes without falling back
			// to AppSettings.ServerUrl.
			bool initialized = _tortenixSyncHttpClient != null || InitTortenixSyncHttpClient(AppSettings.ServerUrl);
			if (initialized)
			{
				taskResult = await _tortenixSyncHttpClient.Check2FACode(username, password, fACode);
				return taskResult;
			}
			taskResult.SetError(ErrorCode.NetworkNoInternetConnection, "TortenixSyncClient konnte nicht initialisiert werden", "");
		}
		catch (Exception ex)
		{
			// As in ValidateUserData, every exception from the request is reported as
			// NetworkNoInternetConnection, with the exception attached.
			taskResult.SetError(ErrorCode.NetworkNoInternetConnection, ex);
		}
		return taskResult;
	}
}
