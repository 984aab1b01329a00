using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolroZo.Outlook.Service.Extensions;
using Microsoft.Office.Interop.Outlook;
using SolroZo.Common;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.Service.Representation;
using Exception = System.Exception;

namespace SolroZo.Outlook.Service
{
    public partial class OutlookService
    {
        /// <summary>
        /// Turns the placeholders of a mail (the copy that is sent) into share links: local files
        /// are uploaded to the upload folder first, then every cloud placeholder gets its share
        /// link, the public links are written into the HTML body, secure links go to each
        /// recipient separately, and the placeholders are removed before the mail is saved.
        /// A missing local file, a full quota, a failed upload or a refused secure link throws;
        /// ProcessSolroZosAsync reports the exception.
        /// </summary>
        public async Task<ServiceReply> ProcessSolroZos(MailItem comItem, List<RecipientSharePermissions> recipients)
        {
            using (new MethodLogger(_logger, "OutlookService.ProcessSolroZos()"))
            {
                if (!SolroZoAllowed())
                {
                    _logger.Warn(() => "Cloud attachments cannot be processed: creating shares is not allowed for the account");
                    return new ServiceReply(ServiceStatus.Failure, "Creating share links is not allowed for your account or you are not signed in.");
                }

                // Local placeholders become cloud placeholders, so the second pass sees them too.
                await ConvertLocalAttachmentsAsync(comItem);

                List<string> repIds = new List<string>();
                List<string> tempFilePaths = new List<string>();
                List<Microsoft.Office.Interop.Outlook.Attachment> cloudAttachments = new List<Microsoft.Office.Interop.Outlook.Attachment>();
                IDictionary<string, string> links;
                bool secureShareExist;

                Microsoft.Office.Interop.Outlook.Attachments comAttachments = comItem.Attachments;
                try
                {
                    int count = comAttachments.Count;
                    for (int i = 1; i <= count; ++i)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment comAttachment = comAttachments[i];
                        bool kept = false;
                        try
                        {
                            if (comAttachment.IsSolroZo(_logger))
                            {
                                repIds.Add(comAttachment.GetNodeRepresentation(_logger));
                                tempFilePaths.Add(comAttachment.GetTempFilePath(_logger));
                                // Kept for ProcessAllAttachments and released below.
                                cloudAttachments.Add(comAttachment);
                                kept = true;
                            }
                        }
                        finally
                        {
                            if (!kept)
                            {
                                COMReleaser.TryToReleaseComObject(ref comAttachment, _logger);
                            }
                        }
                    }

                    _logger.DebugFormat("Creating share links for {0} cloud attachment(s)", cloudAttachments.Count);
                    links = ProcessAllAttachments(comItem, cloudAttachments,
                                                  recipients ?? new List<RecipientSharePermissions>(),
                                                  out secureShareExist);
                }
                finally
                {
                    for (int i = 0; i < cloudAttachments.Count; ++i)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment comAttachment = cloudAttachments[i];
                        COMReleaser.TryToReleaseComObject(ref comAttachment, _logger);
                    }
                    COMReleaser.TryToReleaseComObject(ref comAttachments, _logger);
                }

                // Public links are listed in the body; secure links were sent to each recipient,
                // and the body only notes that.
                if (links.Count > 0 || secureShareExist)
                {
                    comItem.HTMLBody = _bodyFormatter.InsertLinks(comItem.HTMLBody, links, comItem.GetSenderName(_logger), secureShareExist);
                }

                comItem.RemoveSolroZos(_logger);

                foreach (string repId in repIds.Where(id => !string.IsNullOrEmpty(id)))
                {
                    RemoveNodeRepresentation(repId);
                }

                foreach (string tempFilePath in tempFilePaths.Where(path => !string.IsNullOrEmpty(path)))
                {
                    DeleteTempPlaceholderFile(tempFilePath);
                }

                comItem.Save();

                return new ServiceReply(ServiceStatus.Success, string.Empty);
            }
        }

        /// <summary>
        /// Uploads each local-file placeholder and removes its source when it was flagged for
        /// deletion. The first failure stops the pass and propagates.
        /// </summary>
        private async Task ConvertLocalAttachmentsAsync(MailItem comItem)
        {
            using (new MethodLogger(_logger, "OutlookService.ConvertLocalAttachmentsAsync()"))
            {
                Microsoft.Office.Interop.Outlook.Attachments comAttachments = comItem.Attachments;
                try
                {
                    int count = comAttachments.Count;
                    for (int i = 1; i <= count; ++i)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment comAttachment = comAttachments[i];
                        try
                        {
                            if (!comAttachment.IsLocalAttachment(_logger))
                            {
                                continue;
                            }

                            await ConvertLocalToSolroZoAsync(comAttachment);
                            DeleteSource(comAttachment);
                        }
                        finally
                        {
                            COMReleaser.TryToReleaseComObject(ref comAttachment, _logger);
                        }
                    }
                }
                finally
                {
                    COMReleaser.TryToReleaseComObject(ref comAttachments, _logger);
                }
            }
        }

        /// <summary>
        /// Deletes a placeholder's empty temp file and then its folder when nothing else is left
        /// in it. Failures are only logged.
        /// </summary>
        private void DeleteTempPlaceholderFile(string tempFilePath)
        {
            using (new MethodLogger(_logger, "OutlookService.DeleteTempPlaceholderFile()"))
            {
                try
                {
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }

                    DirectoryInfo parent = _directory.GetParent(tempFilePath);
                    if (parent != null && parent.Exists && !parent.EnumerateFileSystemInfos().Any())
                    {
                        _directory.Delete(parent.FullName, false);
                    }
                }
                catch (Exception ex)
                {
                    _logger.WarnFormat("Cannot delete placeholder file '{0}'; Exception details: '{1}'", tempFilePath, ex);
                }
            }
        }
    }
}
