using System;
using ModelRepresentation = SolroZo.Model.Representation;

namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Factory to create instances of INodeRepresentation
	/// </summary>
	public interface INodeRepresentationFactory
	{
		/// <summary>
		/// Initializes an empty instance of INodeRepresentation
		/// </summary>
		INodeRepresentation Create();

		/// <summary>
		/// Creates INodeRepresentation with Display Name, Reference URI,
		/// Last Modified Time, Size, Children Representation and Node Representation Type
		/// </summary>
		INodeRepresentation Create(string displayName, Uri referenceUri, DateTime? lastModified, long? size, ChildrenRepresentation children, NodeRepresentationType type);

		/// <summary>
		/// Creates INodeRepresentation from INode Model Representation
		/// </summary>
		INodeRepresentation FromINode(ModelRepresentation.INode node);
	}
}
