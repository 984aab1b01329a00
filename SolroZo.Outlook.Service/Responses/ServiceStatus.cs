namespace SolroZo.Outlook.Service.Responses
{
	/// <summary>
	/// An enumaration of response types that can be returned by service implemenation
	/// </summary>
	public enum ServiceStatus
	{
		/// <summary>
		/// Success status that indicates a successful response
		/// </summary>
		Success,

		/// <summary>
		/// Warning Status that indicates either a partial execution or fail to notify respective party
		/// </summary>
		Warning,

		/// <summary>
		/// A failure status that indicates the operation could not be successfully completed
		/// </summary>
		Failure,

		/// <summary>
		/// An authentication Error has occured, futher communicaiton is required
		/// </summary>
		AuthenticationRequired,

		/// <summary>
		/// An authenication code is required to complete the transaction
		/// </summary>
		AuthenticationCodeRequired
	}
}
