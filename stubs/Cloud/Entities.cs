// Stand-in for the cloud SDK's data objects: plain values that CloudStandIn fills from its data
// folder and hands back through ICloud.
using System;
using System.Collections.Generic;
using SolroZo.Data.Entities;
using SolroZo.DataLayer.Entities.Anchor;
using SolroZo.Model.Representation;

namespace SolroZo.Cloud.StandIn
{
	public sealed class CloudFolderInfo : IFolderInfo
	{
		public string Path { get; set; }
		public long RootId { get; set; }
	}

	public sealed class CloudFileInfo : IFileInfo
	{
		public string DisplayName { get; set; }
		public Uri ReferenceUri { get; set; }
		public DateTime? LastModified { get; set; }
		public long? Size { get; set; }
	}

	public sealed class CloudNode : INode
	{
		public string DisplayName { get; set; }
		public Uri ReferenceUri { get; set; }
		public DateTime? LastModified { get; set; }
		public long? Size { get; set; }
		public Children Children { get; set; }
		public NodeType Type { get; set; }
	}

	public sealed class CloudUserInfo : IUserInfo
	{
		public IQuotaInfo Quota { get; set; }
		public bool AllowUserCreateShare { get; set; }
		public IWorkspaceInfo Workspace { get; set; }
		public long RootId { get; set; }
	}

	public sealed class CloudQuotaInfo : IQuotaInfo
	{
		public long Limit { get; set; }
		public long Usage { get; set; }
		public long MaxFileSize { get; set; }
	}

	public sealed class CloudWorkspaceInfo : IWorkspaceInfo
	{
		public string DisplayName { get; set; }
		public string ContentsUrl { get; set; }
	}

	public sealed class CloudPersonInfo : IPersonInfo
	{
		public bool SystemAdmin { get; set; }
		public bool SiteAdmin { get; set; }
	}

	public sealed class CloudShareLink : IShareLinkContent
	{
		public string Url { get; set; }
		public IEnumerable<ISubscriberHashContent> SubscriberHashes { get; set; }
	}

	public sealed class CloudSubscriberHash : ISubscriberHashContent
	{
		public string Email { get; set; }
		public string Hash { get; set; }
	}
}
