using SolroZo.Model.ValueObjects;

namespace SolroZo.DataLayer.Access.Anchor
{
	public class TokenFactory : ITokenFactory
	{
		/// <summary>
		/// A new empty token (Value is empty), which no server accepts.
		/// </summary>
		public IToken Create()
		{
			return new AccessToken(string.Empty);
		}
	}

	public class AccessToken : IToken
	{
		public AccessToken(string value)
		{
			Value = value;
		}

		public string Value { get; }
	}
}
