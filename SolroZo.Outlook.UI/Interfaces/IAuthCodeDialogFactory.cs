/*
 * Creates auth code dialogs, and host, username and password are optional and default to null.
 */
namespace SolroZo.Outlook.UI.Interfaces
{
	public interface IAuthCodeDialogFactory
	{
		IAuthCodeDialog Create(string host = null, string username = null, string password = null);
	}
}
