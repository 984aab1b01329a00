namespace SolroZo.Outlook.Service
{
	/// <summary>
	/// Callbacks raised by the service regarding the access token
	/// </summary>
	public interface IAccessTokenCallbacks
	{
		/// <summary>
		/// Called when the access token has expired
		/// </summary>
		/// <param name="sender">Service whose token has expired</param>
		/// <returns>Status returned by the Add-In</returns>
		bool expired(IOutlookService sender);
	}
}
