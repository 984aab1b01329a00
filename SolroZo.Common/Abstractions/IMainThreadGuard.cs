using System;

namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// Runs delegates on the thread that created the guard (Outlook's main thread).
	/// </summary>
	public interface IMainThreadGuard
	{
		bool InvokeRequired { get; }

		/// <summary>
		/// Runs the delegate on the main thread, waits for it and returns its result.
		/// </summary>
		object Invoke(Delegate method);
	}
}
