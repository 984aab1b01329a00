using SolroZo.DataLayer.Entities.Anchor;
using SolroZo.Model.ValueObjects;

namespace SolroZo.DataLayer.Access.Anchor
{
	public interface ITokenFactory
	{
		/// <summary>
		/// An empty token, valid for nothing: the state before a login.
		/// </summary>
		IToken Create();
	}

	public interface IShareLinkRequestParamsFactory
	{
		IShareLinkRequestParams Create();
	}

	public interface IUpdateSubscriberRequestParamsFactory
	{
		IUpdateSubscriberRequestParams Create();
	}
}
