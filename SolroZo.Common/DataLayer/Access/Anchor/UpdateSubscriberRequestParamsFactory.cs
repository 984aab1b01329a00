/*
 * Produces empty subscriber-update parameters: Hash is null and both access flags are false, so
 * write or delete access is granted only when a caller sets it.
 */
using SolroZo.DataLayer.Entities.Anchor;

namespace SolroZo.DataLayer.Access.Anchor
{
	public class UpdateSubscriberRequestParamsFactory : IUpdateSubscriberRequestParamsFactory
	{
		public IUpdateSubscriberRequestParams Create()
		{
			return new UpdateSubscriberRequestParams();
		}
	}

	public class UpdateSubscriberRequestParams : IUpdateSubscriberRequestParams
	{
		public string Hash { get; set; }

		public bool WriteAccess { get; set; }

		public bool DeleteAccess { get; set; }
	}
}
