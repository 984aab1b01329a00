using System.Collections.Generic;

namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Represent a group of Nodes, i.e, Children
	/// </summary>
	public class ChildrenRepresentation
	{
		/// <summary>
		/// Initializes a instance of ChildrenRepresentation
		/// </summary>
		public ChildrenRepresentation()
		{
			// The list starts empty rather than null, so callers may add to it or iterate it
			// without a null check.
			this.List = new List<INodeRepresentation>();
		}

		/// <summary>
		/// Gets NodeRepresentation list
		/// </summary>
		public List<INodeRepresentation> List { get; private set; }
	}
}
