/*
 * Mutable progress record with a status text, an int progress value and finished and canceled
 * flags; it starts unfinished.
 */
using System;

namespace Tortenix.Core.Async
{
	public class DownloadProgress
	{
		public DownloadProgress(string status)
		{
			IsFinished = false;
			Status = status;
		}

		public string Status { get; set; }
		public int Progress { get; set; }
		public bool IsFinished { get; set; }
		public bool Canceled { get; set; }
	}
}
