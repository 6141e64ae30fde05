/*
 * Wraps a Task<TResult> so bindings can read its status, outcome and result as properties and be
 * notified when it finishes. SetTask stores the task and, if it is still running, starts
 * WatchTaskAsync without awaiting it. The watcher awaits the task, passes the outcome to
 * IExceptionHandler, then raises PropertyChanged for the affected properties. SetTask must come
 * before any property is read, because every getter goes through Task.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MvvmCross;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Core.Async
{
	public sealed class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
	{
		private readonly TResult _defaultResult;

		public NotifyTaskCompletion()
		{
			_defaultResult = default(TResult);
		}

		public bool SetTask(Task<TResult> task)
		{
			Task = task;

			// An already completed task gets no watcher and so raises no change events; the caller
			// reads the properties directly.
			if (!task.IsCompleted)
			{
				WatchTaskAsync(task);
			}

			return task.IsCompleted;
		}

		private async Task WatchTaskAsync(Task task)
		{
			var taskResult = new TaskResult<bool>();
			try
			{
				await task;
			}
			catch (Exception e)
			{
				// Awaiting a canceled task throws as well, so cancellation is also reported as
				// OTHER_ERROR.
				taskResult.SetError(ErrorCode.OTHER_ERROR, e);
			}

			// Runs on every outcome; the result stays successful when the task did not throw.
			Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult);

			// Copied to a local so a subscriber leaving between the check and the calls cannot
			// make the handler null.
			var propertyChangedEventHandler = PropertyChanged;
			if (propertyChangedEventHandler != null)
			{
				propertyChangedEventHandler(this, new PropertyChangedEventArgs("Status"));
				propertyChangedEventHandler(this, new PropertyChangedEventArgs("IsCompleted"));
				propertyChangedEventHandler(this, new PropertyChangedEventArgs("IsNotCompleted"));
				// The three events above fire on every outcome. The rest fire only for the
				// matching outcome, and cancellation is checked first.
				if (task.IsCanceled)
				{
					propertyChangedEventHandler(this, new PropertyChangedEventArgs("IsCanceled"));
				}
				else if (task.IsFaulted)
				{
					propertyChangedEventHandler(this, new PropertyChangedEventArgs("IsFaulted"));
					propertyChangedEventHandler(this, new PropertyChangedEventArgs("Exception"));
					propertyChangedEventHandler(this, new PropertyChangedEventArgs("InnerException"));
					propertyChangedEventHandler(this, new PropertyChangedEventArgs("ErrorMessage"));
				}
				else
				{
					propertyChangedEventHandler(this, new PropertyChangedEventArgs("IsSuccessfullyCompleted"));
					propertyChangedEventHandler(this, new PropertyChangedEventArgs("Result"));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string ErrorMessage
		{
			get
			{
				if (InnerException != null)
				{
					return InnerException.Message;
				}

				return null;
			}
		}

		public AggregateException Exception
		{
			get { return Task.Exception; }
		}

		public Exception InnerException
		{
			get
			{
				if (Exception != null)
				{
					return Exception.InnerException;
				}

				return null;
			}
		}

		public bool IsCanceled
		{
			get { return Task.IsCanceled; }
		}

		public bool IsCompleted
		{
			get { return Task.IsCompleted; }
		}

		public bool IsFaulted
		{
			get { return Task.IsFaulted; }
		}

		public bool IsNotCompleted
		{
			get { return !Task.IsCompleted; }
		}

		public bool IsSuccessfullyCompleted
		{
			get { return Task.Status == TaskStatus.RanToCompletion; }
		}

		public TResult Result
		{
			get
			{
				// Task.Result would block on a running task and throw on a faulted or canceled
				// one, so any other status returns the default.
				if (Task.Status != TaskStatus.RanToCompletion)
				{
					return _defaultResult;
				}

				return Task.Result;
			}
		}

		public TaskStatus Status
		{
			get { return Task.Status; }
		}

		public Task<TResult> Task { get; private set; }
	}
}
