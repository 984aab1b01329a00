/*
 * Event arguments carrying a connection Status, set once by the constructor and read-only
 * afterwards.
 */
using System;
using Status = SolroZo.Model.Responses.Status;


namespace SolroZo.Outlook.Service.EventsArgs
{
    public class ConnectionStatusChangesArgs : EventArgs
    {
        public Status ConnectionStatus { get; private set; }

        public ConnectionStatusChangesArgs(Status connectionStatus)
        {
            ConnectionStatus = connectionStatus;
        }
    }
}
