using System.IO;

namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// The file system's directory operations, in the shape of System.IO.Directory.
	/// </summary>
	public interface IDirectory
	{
		DirectoryInfo CreateDirectory(string path);

		/// <summary>
		/// Returns null when the path has no parent.
		/// </summary>
		DirectoryInfo GetParent(string path);

		void Delete(string path, bool recursive);
	}
}
