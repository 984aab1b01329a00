/*
 * Defines the reply objects handed back to service callers: a base reply with a status and
 * message, a generic reply that adds a result, and an Outlook reply that also adds a message id
 * and subject. Every constructor is internal, so code outside this assembly only receives replies
 * and never builds them. The FromOperationResponse factories turn a model OperationResponse into a
 * reply by switching its Status onto ServiceStatus and copying its message. Status and Message are
 * fixed once constructed.
 */
using SolroZo.Model.Responses;

namespace SolroZo.Outlook.Service.Responses
{
    public class ServiceReply
    {
        /// <summary>
        /// Stores both arguments without checks, so a null message stays null.
        /// </summary>
        internal ServiceReply(ServiceStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        /// <summary>
        /// Copies the message unchanged and maps the status one to one.
        /// </summary>
        internal static ServiceReply FromOperationResponse(OperationResponse response)
        {
            ServiceStatus status;
            // A null response throws NullReferenceException here, before any reply is built.
            switch (response.Status)
            {
                case SolroZo.Model.Responses.Status.Success:
                    status = ServiceStatus.Success;
                    break;
                case SolroZo.Model.Responses.Status.Failure:
                    status = ServiceStatus.Failure;
                    break;
                case SolroZo.Model.Responses.Status.AuthenticationRequired:
                    status = ServiceStatus.AuthenticationRequired;
                    break;
                case SolroZo.Model.Responses.Status.AuthenticationCodeRequired:
                    status = ServiceStatus.AuthenticationCodeRequired;
                    break;
                // Any status not listed, including values added later, is reported as Success.
                default:
                    status = ServiceStatus.Success;
                    break;
            }

            return new ServiceReply(status, response.Message);
        }

        public string Message { get; private set; }

        public ServiceStatus Status { get; private set; }
    }

    /// <summary>
    /// Adds a typed payload. Status and Message still come only through the base constructor.
    /// </summary>
    public class ServiceReply<T> : ServiceReply
    {
        internal ServiceReply(ServiceStatus status, string message, T result)
            : base(status, message)
        {
            Result = result;
        }

        /// <summary>
        /// Uses the same status mapping as the base class; a change to one mapping must be made in
        /// both.
        /// </summary>
        internal static ServiceReply<T> FromOperationResponse(OperationResponse response, T result)
        {
            ServiceStatus status;
            // As in the base class, an unlisted status falls to default and becomes Success, with
            // the result still attached.
            switch (response.Status)
            {
                case SolroZo.Model.Responses.Status.Success:
                    status = ServiceStatus.Success;
                    break;
                case SolroZo.Model.Responses.Status.Failure:
                    status = ServiceStatus.Failure;
                    break;
                case SolroZo.Model.Responses.Status.AuthenticationRequired:
                    status = ServiceStatus.AuthenticationRequired;
                    break;
                case SolroZo.Model.Responses.Status.AuthenticationCodeRequired:
                    status = ServiceStatus.AuthenticationCodeRequired;
                    break;
                default:
                    status = ServiceStatus.Success;
                    break;
            }

            // The result comes from the caller, not from the response, and may be default(T).
            return new ServiceReply<T>(status, response.Message, result);
        }

        /// <summary>
        /// Unlike Status and Message, Result has a public setter and can be replaced after
        /// construction.
        /// </summary>
        public T Result { get; set; }
    }

    /// <summary>
    /// Has no factory method, so its id and subject must be passed to the constructor; they cannot
    /// be changed afterwards.
    /// </summary>
    public class OutlookServiceReply<T> : ServiceReply<T>
    {
        internal OutlookServiceReply(ServiceStatus status, string message, string messageId, string messageSubject, T result) : base(status, message, result)
        {
            MessageId = messageId;
            MessageSubject = messageSubject;
        }

        public string MessageId { get; private set; }

        public string MessageSubject { get; private set; }
    }
}
