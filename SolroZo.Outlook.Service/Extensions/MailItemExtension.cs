/*
 * Extension methods for Outlook mail items that read and write the add-in's string properties,
 * check the sending account, discard the item, and strip marked attachments. Property access goes
 * through the private TryGetProperty and TrySetProperty helpers, which delegate to
 * PropertyAccessorExtension. Getters fall back to the caller's default when a property is absent
 * or unreadable, and setters report failure as false. The COM objects these methods fetch
 * (accessor, account, attachments collection and each attachment) are released in finally blocks.
 */
using SolroZo.Common.Abstractions;
using System;
using SolroZo.Common;
using SolroZo.Outlook.Service.ServiceUtils;

namespace SolroZo.Outlook.Service.Extensions
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public static class MailItemExtension
    {

        /// <summary>
        /// A missing property, or any failure to read it, gives defaultValue; with no default
        /// given, IdEquals sees null and treats the item as having no ID.
        /// </summary>
        public static string GetItemID(this Outlook.MailItem comItem, ILogger logger, string defaultValue = null)
        {
            string value;

            if (!comItem.TryGetProperty(Properties.SSMailItemIDProperty, out value,
                logger))
            {
                value = defaultValue;
            }

            return value;
        }
        /// <summary>
        /// Returns false instead of throwing when the write fails, because the accessor helper
        /// catches every exception and logs it as a warning.
        /// </summary>
        public static bool SetItemID(this Outlook.MailItem comItem, ILogger logger, string value)
        {
            return comItem.TrySetProperty(
                    Properties.SSMailItemIDProperty, value, logger
                );
        }


        public static string GetTemplatePath(this Outlook.MailItem comItem, ILogger logger, string defaultValue = null)
        {
            string value;

            if (!comItem.TryGetProperty(Properties.TemplateProperty, out value,
                logger))
            {
                value = defaultValue;
            }

            return value;
        }
        public static bool SetTemplatePath(this Outlook.MailItem comItem, ILogger logger, string value)
        {
            return comItem.TrySetProperty(
                    Properties.TemplateProperty, value, logger
                );
        }

        public static string GetSenderName(this Outlook.MailItem comItem, ILogger logger, string defaultValue = null)
        {
            string value;

            if (!comItem.TryGetProperty(Properties.SenderNameProperty, out value,
                logger))
            {
                value = defaultValue;
            }

            return value;
        }
        public static bool SetSenderName(this Outlook.MailItem comItem, ILogger logger, string value)
        {
            return comItem.TrySetProperty(
                    Properties.SenderNameProperty, value, logger
                );
        }

        /// <summary>
        /// A new PropertyAccessor is fetched on each call and released before returning. The inner
        /// call sets result to the type's default whenever it returns false.
        /// </summary>
        private static bool TryGetProperty<T>(this Outlook.MailItem comItem, string propertyName,
         out T result, ILogger logger = null)
        {

            var comPropertyAccessor = comItem.PropertyAccessor;
            try
            {
                return comPropertyAccessor.TryGetProperty(propertyName, out result, logger);
            }
            finally
            {
                COMReleaser.TryToReleaseComObject(ref comPropertyAccessor, logger);
            }
        }

        /// <summary>
        /// Follows the same pattern as TryGetProperty: the accessor is fetched, used once and
        /// released, even though the inner call never throws.
        /// </summary>
        private static bool TrySetProperty(this Outlook.MailItem comItem, string propertyName, object value, ILogger logger = null)
        {

            var comPropertyAccessor = comItem.PropertyAccessor;
            try
            {
                return comPropertyAccessor.TrySetProperty(propertyName, value, logger);
            }
            finally
            {
                COMReleaser.TryToReleaseComObject(ref comPropertyAccessor, logger);
            }
        }

        /// <summary>
        /// Releases the account right after the null check so the COM reference is not kept.
        /// </summary>
        public static bool HasDefaultAccount(this Outlook.MailItem comItem, ILogger logger = null)
        {
            // The result is true only when SendUsingAccount returns a non-null account.
            Outlook.Account sendingAccount = comItem.SendUsingAccount;
            try
            {
                return sendingAccount != null;
            }
            finally
            {
                COMReleaser.TryToReleaseComObject(ref sendingAccount, logger);
            }
        }

        public static void SafelyDiscardMailItem(this Outlook.MailItem comItem, ILogger logger = null)
        {
            //discard the mail editor
            if (comItem == null)
                return;

            // The account is read before the try so that the finally releases it even when reading
            // the subject, closing or deleting throws.
            Outlook.Account sendingAccount = comItem.SendUsingAccount;
            try
            {
                string subject = comItem.Subject;
                if (logger != null)
                {
                    logger.InfoFormat("Safely discarding/deleting e-mail with subject {0}", subject);
                }

                // Only IMAP messages are closed with discard before the delete. Every account type
                // is deleted.
                bool isImapAccount = sendingAccount != null && sendingAccount.AccountType ==
                                     Outlook.OlAccountType.olImap;
                if (isImapAccount)
                {
                    // Closing with olDiscard drops unsaved changes in the open item before it is
                    // deleted.
                    comItem.Close(Outlook.OlInspectorClose.olDiscard);
                    if (logger != null)
                    {
                        logger.InfoFormat("Discarded e-mail with subject {0}", subject);
                    }
                }

                // Delete is reached only if every earlier step succeeded, since an exception skips
                // straight to the catch.
                comItem.Delete();
                if (logger != null)
                {
                    logger.InfoFormat("Deleted e-mail with subject {0}", subject);
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged only at debug level and swallowed, so the caller cannot
                // tell whether the item was actually deleted.
                if (logger != null)
                {
                    logger.DebugFormat("Error discarding e-mail. Error details: {0}", ex);
                }
                //ignore
            }
            finally
            {
                COMReleaser.TryToReleaseComObject(ref sendingAccount, logger);
            }
        }

        public static bool SubjectEquals(this Outlook.MailItem comItem, string subject)
        {
            // A null or empty subject matches every item.
            return string.IsNullOrEmpty(subject) || comItem.Subject == subject;
        }

        public static bool IdEquals(this Outlook.MailItem comItem, string id, ILogger logger)
        {
            var mailId = comItem.GetItemID(logger);
            // A message with no stored ID never matches, even when the id passed in is null.
            return mailId != null && mailId.Equals(id);
        }

        public static bool CreatedToday(this Outlook.MailItem comItem)
        {
            if (comItem == null)
                return false;

            // DateTime.Now is read once, so both the Date and Month/Day checks compare against the
            // same instant.
            var today = DateTime.Now;
            var creationTime = comItem.CreationTime;

            // The Date comparison alone settles this, and it uses local time on both sides.
            return creationTime.Date == today.Date && creationTime.Month == today.Month
                && creationTime.Day == today.Day;
        }

        public static Outlook.OlAccountType? GetSendingAccountType(this Outlook.MailItem comItem, ILogger logger = null)
        {
            if (comItem == null)
            {
                return null;
            }

            // A null account returns before the try, so only a non-null account reaches the
            // release in finally.
            Outlook.Account sendingAccount = comItem.SendUsingAccount;
            // No sending account gives null, the same as a null item.
            if (sendingAccount == null)
            {
                return null;
            }

            try
            {
                return sendingAccount.AccountType;
            }
            finally
            {
                COMReleaser.TryToReleaseComObject(ref sendingAccount, logger);
            }
        }

        public static void RemoveSolroZos(this Outlook.MailItem comItem, ILogger logger = null)
        {
            Outlook.Attachments attachments = comItem.Attachments;
            try
            {
                // Count is read once and then kept in step by hand as items are removed. For three
                // attachments where the first two are marked, index 1 is removed twice (count 3 to
                // 2 to 1). The third is then kept, the index moves to 2, and the loop ends.
                int count = attachments.Count;

                if (logger != null)
                {
                    logger.InfoFormat("Total attachment count: {0}", count);
                }

                int attachmentIndex = 1;
                // Outlook collections are indexed from 1. After a removal the next item moves into
                // the same index, so only the count drops. The index moves on only when an item is
                // kept.
                while (attachmentIndex <= count)
                {
                    // The attachment is fetched fresh at the current index on every pass, because
                    // a removal shifts the later items down by one.
                    Outlook.Attachment comAttachment = attachments[attachmentIndex];
                    try
                    {
                        // IsSolroZo is true only when the attachment's marker property reads
                        // "YES". A missing or unreadable marker keeps the attachment.
                        if (comAttachment.IsSolroZo(logger))
                        {
                            attachments.Remove(attachmentIndex);
                            --count;
                        }
                        else
                        {
                            ++attachmentIndex;
                        }
                    }
                    finally
                    {
                        // Each fetched attachment is released before the next is taken, whether it
                        // was removed or kept.
                        COMReleaser.TryToReleaseComObject(ref comAttachment, logger);
                    }
                }
            }
            finally
            {
                // The collection is released after the loop, including when a removal or property
                // read throws out of it.
                COMReleaser.TryToReleaseComObject(ref attachments, logger);
            }
        }
    }
}
