using System;

namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Represent a node in CloudAPI2
	/// </summary>
	public class NodeRepresentation : INodeRepresentation
	{
		/// <summary>
		/// Initializes a instance of NodeRepresentation
		/// </summary>
		public NodeRepresentation()
		{
		}

		/// <summary>
		/// Initializes a instance of NodeRepresentation
		/// </summary>
		/// <param name="displayName">Display name of the node</param>
		/// <param name="referenceUri">URI of the node in CloudAPI2</param>
		/// <param name="lastModified">Last Modified date and time of node in CloudAPI2</param>
		/// <param name="size">Size of the Node</param>
		/// <param name="children">Children of the node</param>
		/// <param name="type">Type of node in CloudAPI2</param>
		internal NodeRepresentation(string displayName, Uri referenceUri, DateTime? lastModified, long? size, ChildrenRepresentation children, NodeRepresentationType type)
		{
			// This constructor leaves Path null and NotifyOnUpload and NotifyOnDownload false.
			// Callers set them afterwards if needed.
			this.DisplayName = displayName;
			this.ReferenceUri = referenceUri;
			this.LastModified = lastModified;
			// Size and LastModified may be null. The parameterless constructor leaves them null as
			// well.
			this.Size = size;
			// Children may be null. The factory passes null when the model has no children, which
			// differs from an empty ChildrenRepresentation.
			this.Children = children;
			this.Type = type;
		}

		#region Properties

		/// <summary>
		/// Gets or sets Children group
		/// </summary>
		public ChildrenRepresentation Children { get; set; }

		/// <summary>
		/// Gets or sets Display Name
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets Last Modified time
		/// </summary>
		public DateTime? LastModified { get; set; }

		/// <summary>
		/// Gets or sets Node URI
		/// </summary>
		public Uri ReferenceUri { get; set; }

		/// <summary>
		/// Gets or sets Path of node from CloudAPI2 structure
		/// i.e, TeamShares/Team Asia/Node
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Gets or sets size of the node
		/// </summary>
		public long? Size { get; set; }

		/// <summary>
		/// Gets if node has notification on upload active
		/// </summary>
		public bool NotifyOnUpload { get; set; }

		/// <summary>
		/// Gets if node has notification on download active
		/// </summary>
		public bool NotifyOnDownload { get; set; }

		/// <summary>
		/// Gets or sets type of the node
		/// </summary>
		public NodeRepresentationType Type { get; set; }

		#endregion Properties
	}
}
