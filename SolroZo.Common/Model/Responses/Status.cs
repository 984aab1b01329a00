namespace SolroZo.Model.Responses
{
	/// <summary>
	/// The outcome of a call to the cloud service.
	/// </summary>
	public enum Status
	{
		Unknown = 0,
		Success,
		Failure,
		AuthenticationRequired,
		AuthenticationCodeRequired,
		/// <summary>
		/// The server answered on another port; the response carries it.
		/// </summary>
		UriRedirect,
	}
}
