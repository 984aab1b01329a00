/*
 * Extension methods that read and write custom properties on Outlook attachment COM objects,
 * marking an attachment as cloud-hosted or local and storing its node representation, share
 * settings, file paths, delete-source flag and embedded-attachment data. Every public getter and
 * setter goes through the private TryGetProperty and TrySetProperty, which take a fresh
 * PropertyAccessor, delegate to PropertyAccessorExtension and release the accessor afterwards.
 * Flags are stored as the strings "YES"/"NO" or "1"/"0". The composite setters call
 * SetAttachmentType first and then the individual setters, ignoring their results. IsEmbedded
 * inspects the parent mail item's body format to tell inline attachments apart.
 */
using SolroZo.Common.Abstractions;
using System;
using SolroZo.Common;
using SolroZo.Outlook.Service.ServiceUtils;


namespace SolroZo.Outlook.Service.Extensions
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public static class AttachmentExtension
    {
        /// <summary>
        /// Other clears both type markers; Local and Cloud write them as an opposite YES/NO pair.
        /// </summary>
        public enum AnchorAttachmentType
        {
            Other = 0,
            Local = 1,
            Cloud = 2
        }

        // Solrozo identifier
        public static bool IsSolroZo(this Outlook.Attachment comAttachment, ILogger logger)
        {
            string isSolroZo;
            comAttachment.TryGetProperty(Properties.IsSolroZoProperty,
                out isSolroZo, logger);
            // A missing property leaves the string null, so only a stored "YES" returns true.
            return isSolroZo == "YES";
        }

        // Local attachment identifier
        public static bool IsLocalAttachment(this Outlook.Attachment comAttachment, ILogger logger)
        {
            string isLocalAttachment;
            comAttachment.TryGetProperty(
                Properties.IsLocalAttachmentProperty,
                out isLocalAttachment, logger);
            return isLocalAttachment == "YES";
        }


        /// <summary>
        /// Returns true for Other even if deletion fails. For Local or Cloud, if the first write
        /// fails it returns false and nothing is deleted; if only the second write fails, both
        /// markers are deleted so the attachment is not left with one flag set, and false is
        /// returned.
        /// </summary>
        public static bool SetAttachmentType(this Outlook.Attachment comAttachment, ILogger logger, AnchorAttachmentType value)
        {

            var setResult = true;
            var deleteProps = false;

            // There is no default case, so a value outside the three named ones changes nothing
            // and returns true.
            switch (value)
            {
                case AnchorAttachmentType.Other:
                    deleteProps = true;
                    break;
                case AnchorAttachmentType.Local:
                    setResult = comAttachment.TrySetProperty(
                        Properties.IsLocalAttachmentProperty,
                         "YES", logger);
                    if (setResult)
                    {
                        setResult = comAttachment.TrySetProperty(
                            Properties.IsSolroZoProperty,
                            "NO", logger);

                        if (!setResult)
                        {
                            deleteProps = true;
                        }
                    }
                    break;
                case AnchorAttachmentType.Cloud:
                    setResult = comAttachment.TrySetProperty(
                        Properties.IsSolroZoProperty,
                         "YES", logger);
                    if (setResult)
                    {
                        setResult = comAttachment.TrySetProperty(
                            Properties.IsLocalAttachmentProperty,
                            "NO", logger);

                        if (!setResult)
                        {
                            deleteProps = true;
                        }
                    }
                    break;
            }

            if (deleteProps)
            {
                var comPropertyAccessor = comAttachment.PropertyAccessor;

                try
                {
                    // Each deletion has its own try so that failing to remove one property, for
                    // example because it was never set, does not skip the other; errors are
                    // discarded.
                    try
                    {
                        comPropertyAccessor.DeleteProperty(Properties.IsLocalAttachmentProperty);
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        comPropertyAccessor.DeleteProperty(Properties.IsSolroZoProperty);
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    // The accessor is released even if a deletion throws past the inner handlers.
                    COMReleaser.TryToReleaseComObject(ref comPropertyAccessor, logger);
                }
            }
            return setResult;
        }

        /// <summary>
        /// Returns defaultValue when the read fails for any reason, including a property that was
        /// never set; the same pattern is used by the other string getters below.
        /// </summary>
        public static string GetNodeRepresentation(this Outlook.Attachment comAttachment, ILogger logger, string defaultValue = null)
        {
            string value;

            if (!comAttachment.TryGetProperty(Properties.NodeRepresentationProperty, out value,
                logger))
            {
                value = defaultValue;
            }

            return value;
        }
        public static bool SetNodeRepresentation(this Outlook.Attachment comAttachment, ILogger logger, string value)
        {
            return comAttachment.TrySetProperty(
                    Properties.NodeRepresentationProperty, value, logger
                );
        }

        public static string GetNodeShareSettings(this Outlook.Attachment comAttachment, ILogger logger, string defaultValue = null)
        {
            string value;

            if (!comAttachment.TryGetProperty(Properties.NodeShareSettingsProperty, out value,
                logger))
            {
                value = defaultValue;
            }

            return value;
        }
        public static bool SetNodeShareSettings(this Outlook.Attachment comAttachment, ILogger logger, string value)
        {
            return comAttachment.TrySetProperty(
                    Properties.NodeShareSettingsProperty, value, logger
                );
        }

        public static string GetFilePath(this Outlook.Attachment comAttachment, ILogger logger, string defaultValue = null)
        {
            string value;

            if (!comAttachment.TryGetProperty(Properties.FilePathProperty, out value,
                logger))
            {
                value = defaultValue;
            }

            return value;
        }
        public static bool SetFilePath(this Outlook.Attachment comAttachment, ILogger logger, string value)
        {
            return comAttachment.TrySetProperty(
                    Properties.FilePathProperty, value, logger
                );
        }

        public static string GetTempFilePath(this Outlook.Attachment comAttachment, ILogger logger, string defaultValue = null)
        {
            string value;

            if (!comAttachment.TryGetProperty(Properties.TempFilePathProperty, out value,
                logger))
            {
                value = defaultValue;
            }
            return value;
        }
        public static bool SetTempFilePath(this Outlook.Attachment comAttachment, ILogger logger, string value)
        {
            return comAttachment.TrySetProperty(
                        Properties.TempFilePathProperty, value, logger
                    );
        }

        /// <summary>
        /// A stored "1" means true; any other stored value means false, and only a failed read
        /// returns defaultValue.
        /// </summary>
        public static bool GetDeleteSource(this Outlook.Attachment comAttachment, ILogger logger, bool defaultValue = false)
        {
            string deleteSource;
            if (!comAttachment.TryGetProperty(Properties.DeleteSourceProperty, out deleteSource,
                logger))
            {
                return defaultValue;
            }

            return deleteSource == "1";
        }

        public static bool SetDeleteSource(this Outlook.Attachment comAttachment, ILogger logger, bool value)
        {
            return comAttachment.TrySetProperty(Properties.DeleteSourceProperty, value ? "1" : "0", logger);
        }

        public static string GetEmbeddedAttachment(this Outlook.Attachment comAttachment, ILogger logger, string defaultValue = null)
        {
            string result;
            if (!comAttachment.TryGetProperty(Properties.EmbeddedAttachmentProperty, out result, logger))
            {
                return defaultValue;
            }
            return result;
        }

        public static bool SetEmbeddedAttachment(this Outlook.Attachment comAttachment, ILogger logger, string value)
        {
            return comAttachment.TrySetProperty(Properties.EmbeddedAttachmentProperty, value, logger);
        }

        /// <summary>
        /// Each call takes its own PropertyAccessor and releases it in finally, so callers never
        /// hold the accessor and it is freed even when the read throws.
        /// </summary>
        private static bool TryGetProperty<T>(this Outlook.Attachment comAttachment, string propertyName,
          out T result, ILogger logger = null)
        {

            var comPropertyAccessor = comAttachment.PropertyAccessor;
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
        /// Same accessor lifetime as TryGetProperty; the result is only whether the write
        /// succeeded.
        /// </summary>
        private static bool TrySetProperty(this Outlook.Attachment comAttachment, string propertyName, object value, ILogger logger = null)
        {

            var comPropertyAccessor = comAttachment.PropertyAccessor;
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
        /// Marks the attachment as cloud and stores its node id and share settings; the results of
        /// the individual writes are not checked.
        /// </summary>
        public static void SetSolroZoProperties(this Outlook.Attachment comAttachment, ILogger logger, string nodeRepresentationId, string serializedShareSettings, string tempFilePath = null)
        {
            comAttachment.SetAttachmentType(logger, AnchorAttachmentType.Cloud);
            comAttachment.SetNodeRepresentation(logger, nodeRepresentationId);
            comAttachment.SetNodeShareSettings(logger, serializedShareSettings);
            // The temp path is written only when one is given, so an existing temp path is left
            // untouched otherwise.
            if (!string.IsNullOrEmpty(tempFilePath))
            {
                comAttachment.SetTempFilePath(logger, tempFilePath);
            }
        }

        public static void SetLocalAttachmentProperties(this Outlook.Attachment comAttachment, ILogger logger, string serializedShareSettings, string tempFilePath, string fileName, bool deleteSource)
        {
            comAttachment.SetAttachmentType(logger, AnchorAttachmentType.Local);
            // A local attachment has no node, so the representation is overwritten with an empty
            // string rather than left from an earlier cloud state.
            comAttachment.SetNodeRepresentation(logger, string.Empty);
            comAttachment.SetNodeShareSettings(logger, serializedShareSettings);
            comAttachment.SetTempFilePath(logger, tempFilePath);
            comAttachment.SetFilePath(logger, fileName);
            comAttachment.SetDeleteSource(logger, deleteSource);
        }

        /// <summary>
        /// Copies the cloud metadata from the old attachment to the new one; a value missing on the
        /// old attachment is read as null and passed to the setter as such.
        /// </summary>
        public static void CopySolroZoProperties(this Outlook.Attachment comNewAttachment, Outlook.Attachment comOldAttachment, ILogger logger)
        {
            comNewAttachment.SetAttachmentType(logger, AnchorAttachmentType.Cloud);
            comNewAttachment.SetNodeRepresentation(logger, comOldAttachment.GetNodeRepresentation(logger));
            comNewAttachment.SetNodeShareSettings(logger, comOldAttachment.GetNodeShareSettings(logger));
            // Unlike SetSolroZoProperties, the temp path is copied unconditionally.
            comNewAttachment.SetTempFilePath(logger, comOldAttachment.GetTempFilePath(logger));
        }

        /// <summary>
        /// Only attachments of a MailItem can be embedded; other parents give false. For rich-text
        /// bodies the attach-method value must equal 6; for HTML bodies bit 4 of the attach flags
        /// must be set, e.g. flags 5 gives 5 &amp; 4 = 4, so true, while flags 2 gives false. Other
        /// body formats give false.
        /// </summary>
        public static bool IsEmbedded(this Outlook.Attachment comAttachment, ILogger logger = null)
        {
            // get the message the attachment is added to
            object comParent = comAttachment.Parent;
            // When the cast succeeds comParent and comMailItem are the same object, so it is
            // released once through comMailItem in the finally block.
            Outlook.MailItem comMailItem = comParent as Outlook.MailItem;
            if (comMailItem == null)
            {
                // The parent is released here because the finally block below is never reached on
                // this path.
                COMReleaser.TryToReleaseComObject(ref comParent, logger);
                return false;
            }

            try
            {
                //http://msdn.microsoft.com/en-us/library/cc815476.aspx
                if (comMailItem.BodyFormat == Outlook.OlBodyFormat.olFormatRichText)
                {
                    int value;
                    //return if the hidden attach RTF property is set
                    return comAttachment.TryGetProperty<int>(Properties.AttachMethodProperty, out value, logger) && value == 6;
                }
                //http://msdn.microsoft.com/en-us/library/cc765907.aspx
                else if (comMailItem.BodyFormat == Outlook.OlBodyFormat.olFormatHTML)
                {
                    int attachValue;
                    //return if the hidden attach HTML property is set 
                    return comAttachment.TryGetProperty<int>(Properties.AttachFlagsProperty, out attachValue, logger) && (attachValue & 4) == 4;
                }
            }
            finally
            {
                COMReleaser.TryToReleaseComObject(ref comMailItem, logger);
            }
            return false;
        }

    }
}
