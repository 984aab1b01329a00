/*
 * Wraps Outlook PropertyAccessor reads and writes so that failures become a false result with
 * logging instead of exceptions; the logger is optional and each message is skipped when it is
 * null.
 */
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using System;
using System.Runtime.InteropServices;

namespace SolroZo.Outlook.Service.Extensions
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public static class PropertyAccessorExtension
    {
        /// <summary>
        /// Compared with COMException.ErrorCode to tell a property that is simply absent from other
        /// COM errors.
        /// </summary>
        private const int E_PROPERTY_NOT_FOUND = -2147221233;

        /// <summary>
        /// Unlike the Try methods, this throws if the property is missing or the value cannot be
        /// cast to T.
        /// </summary>
        public static T GetProperty<T>(this Outlook.PropertyAccessor comPropertyAccessor, string propertyName) {
            return (T)comPropertyAccessor.GetProperty(propertyName);
        }

        public static bool TryGetProperty<T>(this Outlook.PropertyAccessor comPropertyAccessor, string propertyName,
            out T result, ILogger logger = null)
        {
            result = default(T);

            try
            {
                if (logger != null)
                {
                    logger.DebugFormat("Retrieving '{0}' Outlook object property", propertyName);
                }

                try
                {
                    // The value is converted to T at run time; a value that cannot be converted
                    // throws and is caught by the outer handler, returning false with result left
                    // at default.
                    result = comPropertyAccessor.GetProperty(propertyName);
                }
                catch (COMException ex)
                {
                    // A missing property is logged at debug level only; any other COM error is
                    // rethrown to the outer catch, which logs a warning, so the method never
                    // throws.
                    if (ex.ErrorCode == E_PROPERTY_NOT_FOUND)
                    {
                        if (logger != null)
                        {
                            logger.DebugFormat("Property '{0}' not found in the given Outlook object", propertyName);
                        }
                        return false;
                    }
                    throw;
                }

                if (logger != null)
                {
                    logger.DebugFormat("Property '{0}' retrieved from the given Outlook object; Value is: '{1}'", propertyName, result);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.WarnFormat("Error retrieving Outlook object property '{0}'; Exception details: {1}", propertyName, ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true only if SetProperty completes; any exception is logged as a warning and
        /// turned into false.
        /// </summary>
        public static bool TrySetProperty(this Outlook.PropertyAccessor comPropertyAccessor, string propertyName, object value,
            ILogger logger = null)
        {
            try
            {
                if (logger != null)
                {
                    logger.DebugFormat("Setting '{0}' Outlook object property to '{1}'", propertyName, value);
                }

                comPropertyAccessor.SetProperty(propertyName, value);

                if (logger != null)
                {
                    logger.DebugFormat("Property '{0}' Outlook object property set", propertyName);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.WarnFormat("Error setting Outlook object property '{0}'; Exception details: {1}", propertyName, ex);
                }
                return false;
            }
        }

        /// <summary>
        /// True only when the read succeeds and the value is exactly "YES", case included; a
        /// missing property or "yes" gives false.
        /// </summary>
        public static bool CheckYesNoProperty(this Outlook.PropertyAccessor comPropertyAccessor, string propertyName, ILogger logger = null)
        {
            string value;
            return comPropertyAccessor.TryGetProperty(propertyName, out value, logger) && value == "YES";
        }
    }
}
