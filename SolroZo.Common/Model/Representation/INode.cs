using System;
using System.Collections.Generic;

namespace SolroZo.Model.Representation
{
	/// <summary>
	/// A node of the cloud tree: the account root, a workspace, a folder or a file.
	/// </summary>
	public interface INode
	{
		string DisplayName { get; }

		Uri ReferenceUri { get; }

		DateTime? LastModified { get; }

		long? Size { get; }

		/// <summary>
		/// Empty for a folder whose children were not listed; null for a file.
		/// </summary>
		Children Children { get; }

		NodeType Type { get; }
	}

	public class Children
	{
		public List<INode> List { get; } = new List<INode>();
	}

	public enum NodeType
	{
		Cloud,
		SyncWorkspace,
		Folder,
		File,
		ShareWorkspace,
		TeamShares,
	}
}
