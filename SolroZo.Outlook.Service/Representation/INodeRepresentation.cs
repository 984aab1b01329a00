using System;

namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Represents an instance of Node Representation
	/// </summary>
	public interface INodeRepresentation
	{
		#region Properties

		/// <summary>
		/// Gets and sets Children of the node
		/// </summary>
		ChildrenRepresentation Children { get; set; }

		/// <summary>
		/// Gets display name of the node
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets last modified date
		/// </summary>
		DateTime? LastModified { get; }

		/// <summary>
		/// Gets URI of the node in CloudAPI
		/// </summary>
		Uri ReferenceUri { get; }

		/// <summary>
		/// Gets and sets the path of the node in CloudAPI structure
		/// </summary>
		string Path { get; set; }

		/// <summary>
		/// Gets size of the node in bytes
		/// </summary>
		long? Size { get; }

		/// <summary>
		/// Gets type of the node
		/// </summary>
		NodeRepresentationType Type { get; }

		#endregion Properties
	}
}
