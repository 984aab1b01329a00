using SolroZo.Common.EventsArgs;

namespace SolroZo.Outlook.Service
{
	/// <summary>
	/// Delegate when access token is refreshed
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="args"> AccessTokenRefreshedArgs</param>
	public delegate void AccessTokenRefreshedHandler(IOutlookService sender, AccessTokenRefreshedArgs args);
}
