namespace SolroZo.Model.ValueObjects
{
	/// <summary>
	/// An access token of the cloud service.
	/// </summary>
	public interface IToken
	{
		string Value { get; }
	}

	public class LoginInfo
	{
		public string Token { get; set; }
	}
}
