using System.Windows.Forms;
using SolroZo.Outlook.UI.CustomControls;
using SolroZo.Outlook.Resources;
using SolroZo.Common.Abstractions;

namespace SolroZo.Outlook.UI.Utils
{
    public class Flag
    {
        public bool Value { get; set; }

        public Flag(bool value)
        {
            Value = value;
        }
    }

    public static class UIHelper
    {
        /// <summary>
        ///     caches share settings in the registry to temporarily persist on this machine.
        ///     Note that this does not save the information to the server's database.
        /// </summary>
        /// <param name="control">The user control whose properties will be saved in the registry.</param>
        /// <param name="registry">The instance of the Registry to use.</param>
        public static void CacheDownloadSettings
            (
                this SetupShareSettingsUserControl control, IRegistry registry
            )
        {
            // A null limit or expiry is stored as "0"; flags are stored as "1" or "0".
            registry.SetValue("DownloadLimit", (control.DownloadLimit ?? 0).ToString());
            registry.SetValue("ExpireShareAfter", (control.ExpireShareAfter ?? 0).ToString());
            registry.SetValue("NotifyOnUpload", (control.NotifyOnUpload ? 1 : 0).ToString());
            registry.SetValue("NotifyOnDownload", (control.NotifyOnDownload ? 1 : 0).ToString());
            registry.SetValue("SecureSharebyDefault", (control.SecureShareByDefault ? 1 : 0).ToString());
        }

        public static void CacheCredentials(this SetupServerSettingsUserControl setupServerSettingsControl, IRegistry registry)
        {
            registry.SetValue("UserID", setupServerSettingsControl.Username);
            // The password is written with the flag set, the same as it is read back in
            // LoginCredentialsInfo; the host is not cached here.
            registry.SetValue("PWD", setupServerSettingsControl.Password, true);
        }
    }
}
