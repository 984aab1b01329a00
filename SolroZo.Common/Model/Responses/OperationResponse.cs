/*
 * A status and message for any operation; the generic form adds a result.
 */
namespace SolroZo.Model.Responses
{
	public class OperationResponse
	{
		public Status Status { get; set; }

		public string Message { get; set; }
	}

	public class OperationResponse<T> : OperationResponse
	{
		public T Result { get; set; }
	}
}
