using System;

using SolroZo.Outlook.Service.EventsArgs;

namespace SolroZo.Outlook.Service
{
	/// <summary>
	/// Delegate for event on connection status change
	/// </summary>
	public delegate void ConnectionStatusChangedHandler(IOutlookService sender, ConnectionStatusChangesArgs args);
}
