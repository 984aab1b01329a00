namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Represents the type of a node in CloudAPI2
	/// </summary>
	public enum NodeRepresentationType
	{
		/// <summary>
		/// Represents a root node in CloudAPI2
		/// </summary>
		Cloud = 1,

		/// <summary>
		/// Represents a sync node in CloudAPI2
		/// </summary>
		SyncWorkspace,

		/// <summary>
		/// Represents a folder in CloudAPI2
		/// </summary>
		Folder,

		/// <summary>
		/// Represents a file in CloudAPI2
		/// </summary>
		File,

		/// <summary>
		/// Gets and sets Workspace of share node 
		/// </summary>
		ShareWorkspace,

		/// <summary>
		/// Gets and sets Unknown type of node 
		/// </summary>
		Unknown,

		/// <summary>
		/// Represents team shares node in CloudAPI2
		/// </summary>
		TeamShares,

		/// <summary>
		///  Represents local folder node in local structure
		/// </summary>
		LocalFolder,

		/// <summary>
		/// Represents a local file node in local structure
		/// </summary>
		LocalFile
	}
}
