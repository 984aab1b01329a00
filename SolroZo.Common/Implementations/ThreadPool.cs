using System;
using System.Threading;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Hands on to System.Threading.ThreadPool; an exception thrown by the callback is logged and
	/// does not end the process.
	/// </summary>
	public class ThreadPool : IThreadPool
	{
		public void QueueUserWorkItem(ILogger logger, WaitCallback callback)
		{
			if (callback == null)
			{
				throw new ArgumentNullException(nameof(callback));
			}

			System.Threading.ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					callback(state);
				}
				catch (Exception ex)
				{
					logger?.Error(() => "A background work item failed", ex);
				}
			});
		}
	}
}
