using System;

namespace SolroZo.Data.Entities
{
	public interface IFolderInfo
	{
		/// <summary>
		/// The folder's path below its root, e.g. "/Shared Items/Mail".
		/// </summary>
		string Path { get; }

		long RootId { get; }
	}

	public interface IFileInfo
	{
		string DisplayName { get; }

		Uri ReferenceUri { get; }

		DateTime? LastModified { get; }

		long? Size { get; }
	}

	public interface IUserInfo
	{
		IQuotaInfo Quota { get; }

		bool AllowUserCreateShare { get; }

		IWorkspaceInfo Workspace { get; }

		long RootId { get; }
	}

	/// <summary>
	/// Limit and Usage in bytes, MaxFileSize in MB.
	/// </summary>
	public interface IQuotaInfo
	{
		long Limit { get; }

		long Usage { get; }

		long MaxFileSize { get; }
	}

	public interface IWorkspaceInfo
	{
		string DisplayName { get; }

		/// <summary>
		/// The URL that folders are created under.
		/// </summary>
		string ContentsUrl { get; }
	}

	public interface IPersonInfo
	{
		bool SystemAdmin { get; }

		bool SiteAdmin { get; }
	}
}
