// Stand-in for the cloud server's storage: the data folder that CloudStandIn serves from. Every
// answer comes from these files, re-read on each use, so they may be edited while the add-in runs.
//
// Layout of the data folder (setting CloudStandInDataFolder, default
// %LOCALAPPDATA%/SolroZo/CloudStandIn):
//   accounts.txt   one account a line: user|password|second-factor code|may create shares|admin
//                  e.g. "alice|secret||yes|no" or "bob|pw|123456|no|site". The code may be empty
//                  (no second factor); flags are yes/no (also true/false, 1/0); admin is no, yes
//                  (site and system), site or system. Missing trailing fields mean no. Lines that
//                  are blank or start with # are ignored; passwords cannot contain '|'.
//   settings.txt   key=value lines: TokenLifetimeSeconds, QuotaLimitBytes, MaxFileSizeMB.
//   files/<user>/  the user's tree; its top-level folders are the root's children ("Shared Items"
//                  is created when missing).
//   shares/<id>.txt one share link a file, key=value lines (see SaveShare).
//   outbox.txt     notices the server "sent": secure-share links and download notices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SolroZo.Cloud.StandIn
{
	public sealed class CloudAccount
	{
		public string User;
		public string Password;
		public string Code;
		public bool MayCreateShares;
		public bool SiteAdmin;
		public bool SystemAdmin;

		/// <summary>
		/// Stable id of the user's root, derived from the user name.
		/// </summary>
		public long RootId => BitConverter.ToInt64(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(User.ToLowerInvariant())), 0) & long.MaxValue;
	}

	internal sealed class ShareSubscriber
	{
		public string Email;
		public string Hash;
		public bool Write;
		public bool Delete;
	}

	internal sealed class ShareRecord
	{
		public string Id;
		public string User;
		public string Node;
		public DateTime Created;
		public DateTime? Expires;
		public int? DownloadLimit;
		public int Downloads;
		public bool NotifyOnUpload;
		public bool NotifyOnDownload;
		public bool LoginRequired;
		public List<ShareSubscriber> Subscribers = new List<ShareSubscriber>();

		public bool IsSpent => (Expires.HasValue && Expires.Value <= DateTime.UtcNow) || (DownloadLimit.HasValue && Downloads >= DownloadLimit.Value);
	}

	internal sealed class CloudData
	{
		public const string SharedItems = "Shared Items";

		private const string AccountsHeader =
			"# Cloud stand-in accounts, one a line: user|password|second-factor code|may create shares|admin\n" +
			"# e.g. alice|secret||yes|no   or   bob|pw|123456|no|site   (admin: no, yes, site, system)\n";

		private const string SettingsHeader =
			"# Cloud stand-in settings (key=value)\n" +
			"TokenLifetimeSeconds=3600\n" +
			"QuotaLimitBytes=10737418240\n" +
			"MaxFileSizeMB=2048\n";

		private readonly object _sync = new object();

		public CloudData(string folder)
		{
			Folder = folder;
		}

		public string Folder { get; }

		private string SharesFolder => Path.Combine(Folder, "shares");

		/// <summary>
		/// Creates the folder, a header-only accounts.txt and a settings.txt with defaults when
		/// missing.
		/// </summary>
		public void EnsureLayout()
		{
			lock (_sync)
			{
				Directory.CreateDirectory(SharesFolder);
				Directory.CreateDirectory(Path.Combine(Folder, "files"));
				if (!File.Exists(Path.Combine(Folder, "accounts.txt")))
					File.WriteAllText(Path.Combine(Folder, "accounts.txt"), AccountsHeader);
				if (!File.Exists(Path.Combine(Folder, "settings.txt")))
					File.WriteAllText(Path.Combine(Folder, "settings.txt"), SettingsHeader);
			}
		}

		public CloudAccount FindAccount(string user)
		{
			EnsureLayout();
			foreach (string line in File.ReadAllLines(Path.Combine(Folder, "accounts.txt")))
			{
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
					continue;

				string[] f = line.Split('|');
				string Field(int i) => i < f.Length ? f[i].Trim() : string.Empty;
				if (!string.Equals(Field(0), user?.Trim(), StringComparison.OrdinalIgnoreCase))
					continue;

				string admin = Field(4).ToLowerInvariant();
				return new CloudAccount
				{
					User = Field(0),
					Password = f.Length > 1 ? f[1] : string.Empty,
					Code = Field(2),
					MayCreateShares = IsYes(Field(3)),
					SiteAdmin = IsYes(admin) || admin == "site",
					SystemAdmin = IsYes(admin) || admin == "system",
				};
			}
			return null;
		}

		public long Setting(string key, long defaultValue)
		{
			string file = Path.Combine(Folder, "settings.txt");
			string line = File.Exists(file) ? File.ReadAllLines(file).FirstOrDefault(l => l.Trim().StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)) : null;
			long value;
			return line != null && long.TryParse(line.Substring(line.IndexOf('=') + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public TimeSpan TokenLifetime => TimeSpan.FromSeconds(Setting("TokenLifetimeSeconds", 3600));

		public long QuotaLimit => Setting("QuotaLimitBytes", 10737418240);

		public long MaxFileSizeMB => Setting("MaxFileSizeMB", 2048);

		/// <summary>
		/// files/&lt;user&gt;, with "Shared Items" created when missing.
		/// </summary>
		public string UserRoot(CloudAccount account)
		{
			string root = Path.Combine(Folder, "files", account.User);
			Directory.CreateDirectory(Path.Combine(root, SharedItems));
			return root;
		}

		public long Usage(CloudAccount account)
		{
			return new DirectoryInfo(UserRoot(account)).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
		}

		/// <summary>
		/// Splits a relative path ("a/b", "\a\b", "/a/b/") into names; throws ArgumentException for
		/// names that would leave the user's tree or are not valid file names.
		/// </summary>
		public static string[] Segments(string relativePath)
		{
			string[] segments = (relativePath ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string s in segments)
			{
				if (s == "." || s == ".." || s.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
					throw new ArgumentException(string.Format("'{0}' is not a valid name.", s));
			}
			return segments;
		}

		public string FullPath(CloudAccount account, string relativePath)
		{
			return Path.Combine(new[] { UserRoot(account) }.Concat(Segments(relativePath)).ToArray());
		}

		public static string NewId(int bytes)
		{
			byte[] data = new byte[bytes];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(data);
			return BitConverter.ToString(data).Replace("-", string.Empty).ToLowerInvariant();
		}

		public void AppendOutbox(string line)
		{
			lock (_sync)
				File.AppendAllText(Path.Combine(Folder, "outbox.txt"), line + Environment.NewLine);
		}

		public void SaveShare(ShareRecord r)
		{
			lock (_sync)
			{
				StringBuilder text = new StringBuilder("# Cloud stand-in share record; Node is relative to files/<User>\n");
				text.AppendFormat(CultureInfo.InvariantCulture,
					"User={0}\nNode={1}\nCreated={2:o}\nExpires={3}\nDownloadLimit={4}\nDownloads={5}\nNotifyOnUpload={6}\nNotifyOnDownload={7}\nLoginRequired={8}\n",
					r.User, r.Node, r.Created, r.Expires?.ToString("o", CultureInfo.InvariantCulture), r.DownloadLimit, r.Downloads, r.NotifyOnUpload, r.NotifyOnDownload, r.LoginRequired);
				foreach (ShareSubscriber s in r.Subscribers)
					text.AppendFormat("Subscriber={0}|{1}|{2}|{3}\n", s.Email, s.Hash, s.Write, s.Delete);
				Directory.CreateDirectory(SharesFolder);
				File.WriteAllText(Path.Combine(SharesFolder, r.Id + ".txt"), text.ToString());
			}
		}

		public ShareRecord LoadShare(string id)
		{
			lock (_sync)
			{
				string file = Path.Combine(SharesFolder, id + ".txt");
				if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || id.Contains("..") || !File.Exists(file))
					return null;

				ShareRecord r = new ShareRecord { Id = id };
				foreach (string line in File.ReadAllLines(file).Where(l => l.Contains('=') && !l.StartsWith("#")))
				{
					string key = line.Substring(0, line.IndexOf('='));
					string v = line.Substring(key.Length + 1);
					switch (key)
					{
						case "User": r.User = v; break;
						case "Node": r.Node = v; break;
						case "Created": r.Created = ParseDate(v) ?? DateTime.UtcNow; break;
						case "Expires": r.Expires = ParseDate(v); break;
						case "DownloadLimit": r.DownloadLimit = v.Length == 0 ? (int?)null : int.Parse(v, CultureInfo.InvariantCulture); break;
						case "Downloads": r.Downloads = int.Parse(v, CultureInfo.InvariantCulture); break;
						case "NotifyOnUpload": r.NotifyOnUpload = IsYes(v); break;
						case "NotifyOnDownload": r.NotifyOnDownload = IsYes(v); break;
						case "LoginRequired": r.LoginRequired = IsYes(v); break;
						case "Subscriber":
							string[] f = v.Split('|');
							r.Subscribers.Add(new ShareSubscriber { Email = f[0], Hash = f[1], Write = f.Length > 2 && IsYes(f[2]), Delete = f.Length > 3 && IsYes(f[3]) });
							break;
					}
				}
				return r;
			}
		}

		/// <summary>
		/// Loads, changes and saves a share record as one step; <paramref name="change"/> returns
		/// whether to save. Null when no such share exists.
		/// </summary>
		public ShareRecord UpdateShare(string id, Func<ShareRecord, bool> change)
		{
			lock (_sync)
			{
				ShareRecord r = LoadShare(id);
				if (r != null && change(r))
					SaveShare(r);
				return r;
			}
		}

		/// <summary>
		/// The share of <paramref name="user"/> that holds the subscriber hash, or null.
		/// </summary>
		public ShareRecord FindShareByHash(string user, string hash)
		{
			lock (_sync)
			{
				if (!Directory.Exists(SharesFolder))
					return null;
				return Directory.GetFiles(SharesFolder, "*.txt")
					.Select(f => LoadShare(Path.GetFileNameWithoutExtension(f)))
					.FirstOrDefault(r => r != null && string.Equals(r.User, user, StringComparison.OrdinalIgnoreCase) && r.Subscribers.Any(s => s.Hash == hash));
			}
		}

		private static DateTime? ParseDate(string v)
		{
			DateTime d;
			return DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d) ? d.ToUniversalTime() : (DateTime?)null;
		}

		private static bool IsYes(string v)
		{
			v = (v ?? string.Empty).Trim().ToLowerInvariant();
			return v == "yes" || v == "y" || v == "true" || v == "1";
		}
	}
}
