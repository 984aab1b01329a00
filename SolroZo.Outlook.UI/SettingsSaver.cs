/*
 * Holds login credentials and tracks which settings are waiting to be saved. LoginCredentialsInfo
 * fills missing values from the registry and compares username, password and host, each with its
 * own rules. SettingsSaver records staged general settings and credentials. SaveSettings then runs
 * the caller's save callbacks for the staged parts, and it writes credentials only while
 * permission is granted.
 */
using System;
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.UI.CustomControls;

namespace SolroZo.Outlook.UI
{
    public class LoginCredentialsInfo
    {
        /// <summary>
        /// Each null argument is filled from the registry key for that field. The password key is
        /// read with the true flag, the same flag CacheCredentials uses when it writes it.
        /// </summary>
        public LoginCredentialsInfo(IRegistry registry, string username = null, string password = null,
            string host = null)
        {
            Username = username ?? registry.GetValue("UserID");
            Password = password ?? registry.GetValue("PWD", true);
            Host = host ?? registry.GetValue("Host");
        }

        public LoginCredentialsInfo(string username, string password, string host)
        {
            Username = username;
            Password = password;
            Host = host;
        }

        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Host { get; private set; }


        /// <summary>
        /// A constant hash puts every instance in one bucket, but it stays consistent with Equals,
        /// which trims hosts and ignores username case.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public override bool Equals(object obj)
        {
            var credentialsInfo = (obj as LoginCredentialsInfo);
            if (credentialsInfo == null) return false;

            // Password is compared case-sensitively and Username ignores case, so Bob/pw equals
            // bob/pw but not Bob/PW.
            if (string.Compare(Password, credentialsInfo.Password, StringComparison.InvariantCulture) != 0 ||
                string.Compare(Username, credentialsInfo.Username, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;

            // Trailing slashes are dropped, so "host/" equals "host"; a null Host equals only
            // another null Host.
            var thisHostName = Host?.TrimEnd('/');
            var otherHostName = credentialsInfo.Host?.TrimEnd('/');

            return
                (string.Compare(thisHostName, otherHostName, StringComparison.InvariantCulture) == 0);
        }

        public LoginCredentialsInfo CopyCredentials()
        {
            // Uses the registry-free constructor so that null fields stay null.
            return new LoginCredentialsInfo(Username, Password, Host);
        }
    }

    public class SettingsSaver
    {
        public bool GeneralSettingsStaged { get; private set; }
        public bool CredentialsStaged { get; private set; }
        public bool CanSaveCredentials { get; private set; }


        public void AllowSaveCredentials()
        {
            CanSaveCredentials = true;
        }

        public void DenySaveCredentials()
        {
            CanSaveCredentials = false;
        }

        public void StageGeneralSettingForSaving()
        {
            GeneralSettingsStaged = true;
            UnsavedChangesAvailable = true;
        }

        public void StageCredentialsForSaving()
        {
            CredentialsStaged = true;
            UnsavedChangesAvailable = true;
        }

        public bool UnsavedChangesAvailable { get; private set; }

        public void SaveSettings(Action saveGeneralSettings, Action saveCredentials)
        {
            if (GeneralSettingsStaged)
            {
                // The flag clears only after the callback returns, so a save that throws leaves
                // the settings staged.
                saveGeneralSettings();
                GeneralSettingsStaged = false;
            }
            // Without permission, credentials stay staged for a later call. After saving,
            // permission is revoked, so each credentials save needs a fresh AllowSaveCredentials.
            if (CredentialsStaged && CanSaveCredentials)
            {
                saveCredentials();
                CredentialsStaged = false;
                DenySaveCredentials();
            }
        }
    }
}
