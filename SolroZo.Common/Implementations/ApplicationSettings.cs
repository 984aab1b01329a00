using System.Globalization;
using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Settings from the add-in's configuration file.
	/// </summary>
	public class ApplicationSettings : IApplicationSettings
	{
		/// <summary>
		/// Used when the configuration has no valid "MaxMailItemsCountToScan".
		/// </summary>
		public const uint DefaultMaxMailItemsCountToScan = 1000;

		private readonly IConfigurationProvider _configuration;

		public ApplicationSettings(IConfigurationProvider configuration)
		{
			_configuration = configuration;
		}

		public uint MaxMailItemsCountToScan
		{
			get
			{
				uint count;
				return uint.TryParse(_configuration["MaxMailItemsCountToScan"], NumberStyles.None, CultureInfo.InvariantCulture, out count)
					? count
					: DefaultMaxMailItemsCountToScan;
			}
		}
	}
}
