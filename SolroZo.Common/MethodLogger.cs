using System;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common
{
	/// <summary>
	/// Logs (at Debug level) entering a method when created and leaving it when disposed. The
	/// logger may be null, then nothing is logged.
	/// </summary>
	public sealed class MethodLogger : IDisposable
	{
		private readonly ILogger _logger;
		private readonly string _methodName;
		private bool _disposed;

		public MethodLogger(ILogger logger, string methodName)
		{
			_logger = logger;
			_methodName = methodName;
			_logger?.Debug(() => string.Format("Enter {0}", _methodName));
		}

		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;
			_logger?.Debug(() => string.Format("Exit {0}", _methodName));
		}
	}
}
