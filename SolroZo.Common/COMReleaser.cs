using System;
using System.Runtime.InteropServices;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common
{
	public static class COMReleaser
	{
		/// <summary>
		/// Releases <paramref name="comObject"/> when it is a COM object and sets the reference to
		/// null in every case. Never throws; a failure is logged when a logger is given.
		/// </summary>
		public static void TryToReleaseComObject<T>(ref T comObject, ILogger logger) where T : class
		{
			try
			{
				if (comObject != null && Marshal.IsComObject(comObject))
				{
					Marshal.ReleaseComObject(comObject);
				}
			}
			catch (Exception ex)
			{
				Type type = comObject?.GetType();
				logger?.Warn(() => string.Format("Releasing a COM object of type {0} failed", type), ex);
			}
			finally
			{
				comObject = null;
			}
		}
	}
}
