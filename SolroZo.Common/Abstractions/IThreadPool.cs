using System.Threading;

namespace SolroZo.Common.Abstractions
{
	public interface IThreadPool
	{
		/// <summary>
		/// Runs the callback on a pool thread; an exception it throws is logged to the logger.
		/// </summary>
		void QueueUserWorkItem(ILogger logger, WaitCallback callback);
	}
}
