using System;
using ModelRepresentation= SolroZo.Model.Representation;

namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Factory to create instances of NodeRepresentation
	/// </summary>
	public class NodeRepresentationFactory : INodeRepresentationFactory
	{
		/// <summary>
		/// Initializes an empty instance of NodeRepresentation
		/// </summary>
		/// <returns>Instance of NodeRepresentation</returns>
		public INodeRepresentation Create()
		{
			return new NodeRepresentation();
		}

		/// <summary>
		/// Creates NodeRepresentation with Display Name, Reference URI, 
		/// Last Modified Time, Size, Children Representation and Node Representation Type
		/// </summary>
		/// <param name="displayName">Display Name</param>
		/// <param name="referenceUri">Reference URI</param>
		/// <param name="lastModified">Last Modified Time</param>
		/// <param name="size">Node Size</param>
		/// <param name="children">Children Representation</param>
		/// <param name="type">Node Representation Type</param>
		/// <returns>NodeRepresentation</returns>
		public INodeRepresentation Create(string displayName, Uri referenceUri, DateTime? lastModified, long? size, ChildrenRepresentation children, NodeRepresentationType type)
		{
			return new NodeRepresentation(displayName, referenceUri, lastModified, size, children, type);
		}

		/// <summary>
		/// Creates ChildrenRepresentation from Children Model Representation
		/// </summary>
		/// <param name="children">Children Model</param>
		/// <returns>ChildrenRepresentation</returns>
		ChildrenRepresentation FromChildren(ModelRepresentation.Children children)
		{
			// A null model yields null rather than an empty ChildrenRepresentation, so Children
			// stays null on the resulting node.
			if (children == null)
			{
				return null;
			}

			var result = new ChildrenRepresentation();
			// Each child is converted recursively through FromINode. A null child in the model
			// list is added as a null entry, not skipped.
			foreach (var child in children.List)
			{
				result.List.Add(this.FromINode(child));
			}

			return result;
		}

		/// <summary>
		/// Creates NodeRepresentation from INode Model Representation
		/// </summary>
		/// <param name="node">Node Model</param>
		/// <returns>NodeRepresentation</returns>
		public INodeRepresentation FromINode(ModelRepresentation.INode node)
		{
			// Null in, null out, so callers must check the result.
			if (node == null)
			{
				return null;
			}

			// Children are converted before the node is built, so the whole subtree is mapped in
			// one call. Path and the notification flags stay unset.
			return new NodeRepresentation(node.DisplayName, node.ReferenceUri, node.LastModified, node.Size,
											this.FromChildren(node.Children), this.FromNodeType(node.Type));
		}

		/// <summary>
		/// Creates NodeRepresentationType from NodeType Model Representation
		/// </summary>
		/// <param name="type">NodeType Model</param>
		/// <returns>NodeRepresentationType></returns>
		NodeRepresentationType FromNodeType(ModelRepresentation.NodeType type)
		{
			// Any model value without a case here becomes Unknown instead of throwing. LocalFolder
			// and LocalFile are never produced by this mapping.
			switch (type)
			{
				case ModelRepresentation.NodeType.Cloud:
					return NodeRepresentationType.Cloud;

				case ModelRepresentation.NodeType.SyncWorkspace:
					return NodeRepresentationType.SyncWorkspace;

				case ModelRepresentation.NodeType.Folder:
					return NodeRepresentationType.Folder;

				case ModelRepresentation.NodeType.File:
					return NodeRepresentationType.File;

				case ModelRepresentation.NodeType.ShareWorkspace:
					return NodeRepresentationType.ShareWorkspace;

				case ModelRepresentation.NodeType.TeamShares:
					return NodeRepresentationType.TeamShares;

				default:
					return NodeRepresentationType.Unknown;
			}
		}
	}
}
