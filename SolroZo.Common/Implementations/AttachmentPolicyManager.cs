/*
 * Reads and writes each attachment setting as a string through IRegistry. Every property goes
 * straight to its own named value and nothing is cached. Integers are parsed and written in the
 * invariant culture and flags are written as "1"/"0", so stored values read back the same under
 * any user locale. Each getter falls back to its default when the value is absent, cannot be
 * parsed or is out of range, so bad stored data never raises an error.
 */
using System;
using System.Globalization;
using SolroZo.Common.Abstractions;
using SolroZo.Common.AttachmentPolicy;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// The user's attachment policy, kept in the registry. A missing or unreadable value gives the
	/// default: AutomaticWhenLimitExceeded, 10 MB, notice shown, native attach enabled, default
	/// upload folder "/Shared Items" in the account's root.
	/// </summary>
	public class AttachmentPolicyManager : IAttachmentPolicyManager
	{
		public const AttachmentPolicyMode DefaultAttachmentPolicy = AttachmentPolicyMode.AutomaticWhenLimitExceeded;
		public const int DefaultAttachmentLimitInMB = 10;
		public const string DefaultUploadFolder = "/Shared Items";

		private readonly IRegistry _registry;

		public AttachmentPolicyManager(IRegistry registry)
		{
			_registry = registry;
		}

		public AttachmentPolicyMode AttachmentPolicy
		{
			get
			{
				int value;
				// A stored integer that is not a member of AttachmentPolicyMode gives the default
				// rather than an undefined enum value.
				return TryGetInt("AttachmentPolicy", out value) && Enum.IsDefined(typeof(AttachmentPolicyMode), value)
					? (AttachmentPolicyMode)value
					: DefaultAttachmentPolicy;
			}
			set { SetInt("AttachmentPolicy", (int)value); }
		}

		public int AttachmentLimitInMB
		{
			get
			{
				int value;
				// A negative stored value such as "-5" gives 10, while "0" is returned as stored.
				return TryGetInt("AttachmentLimitInMB", out value) && value >= 0 ? value : DefaultAttachmentLimitInMB;
			}
			set { SetInt("AttachmentLimitInMB", value); }
		}

		public bool ShowAttachmentNotice
		{
			get { return GetBool("ShowAttachmentNotice", true); }
			set { SetBool("ShowAttachmentNotice", value); }
		}

		public bool NativeClipDisabled
		{
			get { return GetBool("NativeClipDisabled", false); }
			set { SetBool("NativeClipDisabled", value); }
		}

		public bool UseDefaultUploadFolder
		{
			get { return GetBool("UseDefaultUploadFolder", true); }
			set { SetBool("UseDefaultUploadFolder", value); }
		}

		public string UploadFolder
		{
			get
			{
				string value = _registry.GetValue("UploadFolder");
				return string.IsNullOrEmpty(value) ? DefaultUploadFolder : value;
			}
			// Null is stored as an empty string, which the getter reads back as "/Shared Items".
			set { _registry.SetValue("UploadFolder", value ?? string.Empty); }
		}

		public long? UploadRootId
		{
			get
			{
				long value;
				return long.TryParse(_registry.GetValue("UploadRootId"), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value)
					? value
					: null;
			}
			// Setting null writes an empty string, which fails to parse and so reads back as null.
			set { _registry.SetValue("UploadRootId", value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty); }
		}

		private bool TryGetInt(string name, out int value)
		{
			// Only a leading sign is allowed, so whitespace or thousands separators make the parse
			// fail: " 10" gives the default.
			return int.TryParse(_registry.GetValue(name), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
		}

		private void SetInt(string name, int value)
		{
			_registry.SetValue(name, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// "1"/"0" as the other flags of the add-in; "true"/"false" is read too.
		/// </summary>
		private bool GetBool(string name, bool defaultValue)
		{
			string value = _registry.GetValue(name);
			if (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
				return true;
			if (value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
				return false;
			return defaultValue;
		}

		private void SetBool(string name, bool value)
		{
			_registry.SetValue(name, value ? "1" : "0");
		}
	}
}
