/*
 * Implements IDirectory by forwarding each call unchanged, so code written against the interface
 * can be given another implementation.
 */
using System.IO;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Hands on to System.IO.Directory.
	/// </summary>
	public class Directory : IDirectory
	{
		public DirectoryInfo CreateDirectory(string path)
		{
			return System.IO.Directory.CreateDirectory(path);
		}

		public DirectoryInfo GetParent(string path)
		{
			return System.IO.Directory.GetParent(path);
		}

		public void Delete(string path, bool recursive)
		{
			System.IO.Directory.Delete(path, recursive);
		}
	}
}
