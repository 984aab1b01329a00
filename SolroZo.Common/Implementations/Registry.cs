using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Settings in HKCU\Software\SolroZo\Outlook. Encrypted values are stored as base64 of
	/// ProtectedData (current user). A missing plain value falls back to the same-named appSettings
	/// key of the configuration (installer defaults such as BrandingName).
	/// </summary>
	public class Registry : IRegistry
	{
		internal const string KeyPath = @"Software\SolroZo\Outlook";

		private readonly IConfigurationProvider _configuration;

		public Registry(IConfigurationProvider configuration)
		{
			_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		/// <summary>
		/// An encrypted value that cannot be decrypted for this user counts as missing.
		/// </summary>
		public string GetValue(string name, bool encrypted = false)
		{
			string stored = ReadStored(name);
			if (stored == null)
			{
				return encrypted ? null : _configuration[name];
			}

			if (!encrypted || stored.Length == 0)
			{
				return stored;
			}

			try
			{
				byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
				return Encoding.UTF8.GetString(data);
			}
			catch (FormatException)
			{
				return null;
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		public string GetValue(string name, string defaultValue, bool encrypted = false)
		{
			return GetValue(name, encrypted) ?? defaultValue;
		}

		/// <summary>
		/// A null value deletes the stored value.
		/// </summary>
		public void SetValue(string name, string value, bool encrypted = false)
		{
			using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(KeyPath))
			{
				if (value == null)
				{
					key.DeleteValue(name, false);
					return;
				}

				string stored = encrypted && value.Length > 0
					? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser))
					: value;
				key.SetValue(name, stored, RegistryValueKind.String);
			}
		}

		/// <summary>
		/// Numbers (e.g. a DWORD written by an installer) are read as invariant text.
		/// </summary>
		private static string ReadStored(string name)
		{
			using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KeyPath))
			{
				object raw = key?.GetValue(name);
				return raw == null ? null : Convert.ToString(raw, CultureInfo.InvariantCulture);
			}
		}
	}
}
