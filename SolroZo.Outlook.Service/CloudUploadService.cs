/*
 * Decides whether a file should go out as a cloud attachment, returning a ServiceReply<bool> whose
 * value is the decision. The fixed policy modes answer at once; otherwise the file size is
 * compared with the attachment limit from the attachment policy manager, and larger files are then
 * checked against the policy manager's extension exclusions and size limits. Refusals carry a
 * message built from the registry's branding name.
 */
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.AttachmentPolicy;
using SolroZo.Common.PolicyManager;
using IO = System.IO;
using SolroZo.Outlook.Service.Responses;

namespace SolroZo.Outlook.Service
{
    public class CloudUploadService : ICloudUploadService
    {
        private readonly IAttachmentPolicyManager _attachmentPolicyManager;
        private readonly IPolicyManager _policyManager;
        private readonly IRegistry _registry;

        public CloudUploadService(
            IAttachmentPolicyManager attachmentPolicyManager,
            IPolicyManager policyManager,
            IRegistry registry
            )
        {
            _attachmentPolicyManager = attachmentPolicyManager;
            _policyManager = policyManager;
            _registry = registry;
        }

        public ServiceReply<bool> ShouldBeCloudAttached(AttachmentPolicyMode policy, string fileName, int fileSize)
        {
            if (policy == AttachmentPolicyMode.NeverCloud)
            {
                return new ServiceReply<bool>(ServiceStatus.Success, string.Empty, false);
            }
            if (policy == AttachmentPolicyMode.AlwaysCloud)
            {
                return new ServiceReply<bool>(ServiceStatus.Success, string.Empty, true);
            }

            // The limit is held in megabytes and converted to bytes (1024 × 1024 per MB), so a
            // limit of 20 gives 20971520 bytes.
            var sizeLimit = _attachmentPolicyManager.AttachmentLimitInMB * 1048576;
            var extension = IO.Path.GetExtension(fileName);

            // Only files strictly larger than the limit are considered for cloud upload; a file at
            // or below the limit falls through to the reply with Failure status and a false value.
            if (fileSize > sizeLimit)
            {
                // An excluded extension still yields Success status, but with false and a message
                // naming the extension, so callers must read the value and not just the status.
                if (_policyManager.IsExtensionExcludedFromAttach(extension))
                {
                    return new ServiceReply<bool>(ServiceStatus.Success,
                        string.Format("Attachments of filetype '{0}' is not allowed by {1} policy", extension,
                            _registry.GetValue("BrandingName", false)), false);
                }
                // Reached only when the extension is allowed; a size beyond the policy's limits is
                // refused the same way, with a message naming the file.
                if (!_policyManager.FileSatisfyPolicyLimits(fileSize))
                {
                    return new ServiceReply<bool>(ServiceStatus.Success,
                        string.Format("The size of selected file {0} exceeds allowed size by {1} policy.", fileName,
                            _registry.GetValue("BrandingName", false)), false);
                }
                return new ServiceReply<bool>(ServiceStatus.Success, string.Empty, true);
            }
            return new ServiceReply<bool>(ServiceStatus.Failure, string.Empty, false);
        }
    }
}
