using System;
using System.Globalization;
using System.Linq;
using SolroZo.Common.Abstractions;
using SolroZo.Common.PolicyManager;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// The administrator's sharing rules, from the configuration file: "ForceSecureShare"
	/// (true/false or 1/0), "ExcludedExtensions" (separated by ';' or ',', with or without the dot)
	/// and "PolicyMaxFileSizeInMB" (0 or missing = no limit). Read at every call.
	/// </summary>
	public class PolicyManager : IPolicyManager
	{
		private const long BytesPerMB = 1048576;

		private readonly IConfigurationProvider _configuration;

		public PolicyManager(IConfigurationProvider configuration)
		{
			_configuration = configuration;
		}

		public bool ForceSecureShare()
		{
			string value = _configuration["ForceSecureShare"];
			return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1";
		}

		public bool IsExtensionExcludedFromAttach(string extension)
		{
			if (string.IsNullOrEmpty(extension))
			{
				return false;
			}

			string wanted = extension.TrimStart('.');
			return (_configuration["ExcludedExtensions"] ?? string.Empty)
				.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(e => e.Trim().TrimStart('.'))
				.Any(e => e.Length > 0 && string.Equals(e, wanted, StringComparison.OrdinalIgnoreCase));
		}

		public bool FileSatisfyPolicyLimits(long sizeInBytes)
		{
			long maxSizeInMB;
			if (!long.TryParse(_configuration["PolicyMaxFileSizeInMB"], NumberStyles.None, CultureInfo.InvariantCulture, out maxSizeInMB) || maxSizeInMB == 0)
			{
				return true;
			}
			return sizeInBytes <= maxSizeInMB * BytesPerMB;
		}
	}
}
