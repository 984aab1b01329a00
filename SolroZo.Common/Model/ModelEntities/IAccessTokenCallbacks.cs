using SolroZo.Outlook.Model.Services;

namespace SolroZo.Model.ModelEntities
{
	/// <summary>
	/// Asked by the cloud SDK when a request finds the access token expired.
	/// </summary>
	public interface IAccessTokenCallbacks
	{
		/// <returns>Whether the SDK should report the expiry in its response.</returns>
		bool expired(ICloud sender);
	}
}
