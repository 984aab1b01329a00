using System;

namespace SolroZo.Common.EventsArgs
{
	/// <summary>
	/// Raised after the cloud SDK refreshed the access token by itself.
	/// </summary>
	public class AccessTokenRefreshedArgs : EventArgs
	{
	}
}
