using System;

namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// Logger in the log4net style, with lazy overloads that build the message only when the
	/// level is enabled.
	/// </summary>
	public interface ILogger
	{
		void Debug(Func<string> message);
		void Debug(Func<string> message, Exception exception);
		void Info(Func<string> message);
		void Warn(Func<string> message);
		void Warn(Func<string> message, Exception exception);
		void Error(Func<string> message);
		void Error(Func<string> message, Exception exception);
		void Fatal(Func<string> message);
		void DebugFormat(string format, params object[] args);
		void InfoFormat(string format, params object[] args);
		void WarnFormat(string format, params object[] args);
		void ErrorFormat(string format, params object[] args);
	}

	/// <summary>
	/// Logger named after the class that uses it.
	/// </summary>
	public interface ILogger<T> : ILogger
	{
	}
}
