using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Must be created on the main thread (the container creates it at the first Resolve, in the
	/// add-in's constructor). It marshals through a hidden control whose window belongs to that
	/// thread, so the thread must pump messages, as Outlook's does.
	/// </summary>
	public class MainThreadGuard : IMainThreadGuard, IDisposable
	{
		private readonly Control _control;

		public MainThreadGuard()
		{
			_control = new Control();
			// Reading Handle creates the window on this thread; CreateControl would not for a
			// control that is never shown.
			_ = _control.Handle;
		}

		public bool InvokeRequired => _control.InvokeRequired;

		/// <summary>
		/// Runs the delegate on the main thread, waits and returns its result; on the main thread
		/// it runs directly. The delegate's exception reaches the caller.
		/// </summary>
		public object Invoke(Delegate method)
		{
			if (method == null)
			{
				throw new ArgumentNullException(nameof(method));
			}

			if (InvokeRequired)
			{
				return _control.Invoke(method);
			}

			try
			{
				return method.DynamicInvoke();
			}
			catch (TargetInvocationException ex) when (ex.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}

		public void Dispose()
		{
			_control.Dispose();
		}
	}
}
