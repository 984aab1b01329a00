/*
 * Declares callback signatures that receive a service reply. The reply either carries a node
 * representation, with or without a Uri, or carries no payload.
 */
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using System;

namespace SolroZo.Outlook.UI
{
	public delegate void GetNodeRepresentationCallbackDelegate(ServiceReply<INodeRepresentation> reply, Uri uri);
	public delegate void GetRepresentationCallbackDelegate(ServiceReply<INodeRepresentation> reply);
	public delegate void LoginCallbackDelegate(ServiceReply reply);
}
