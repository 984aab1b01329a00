namespace SolroZo.Common.ApplicationSettings
{
	public interface IApplicationSettings
	{
		/// <summary>
		/// How many of the newest items of a folder are scanned; larger folders are skipped.
		/// </summary>
		uint MaxMailItemsCountToScan { get; }
	}
}
