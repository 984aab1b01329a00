namespace SolroZo.Common.PolicyManager
{
	/// <summary>
	/// The rules the server's administrator sets for sharing.
	/// </summary>
	public interface IPolicyManager
	{
		bool ForceSecureShare();

		/// <summary>
		/// The extension comes with its dot, e.g. ".exe".
		/// </summary>
		bool IsExtensionExcludedFromAttach(string extension);

		bool FileSatisfyPolicyLimits(long sizeInBytes);
	}
}
