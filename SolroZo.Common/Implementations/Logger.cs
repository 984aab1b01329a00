/*
 * Routes every Logger<T> into one log4net repository that LogRepository builds on first use. The
 * add-in's output therefore never mixes with log4net's default repository or with any
 * configuration file. The Func<string> overloads build their message only when the level is
 * enabled, so costly text costs nothing when it is filtered out. The Format overloads always pass
 * through and leave the level check to log4net.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Hands on to log4net, logger named after <typeparamref name="T"/>. The add-in's own log4net
	/// repository is configured once, in code, with a rolling file under
	/// %LOCALAPPDATA%\SolroZo\Outlook\.
	/// </summary>
	public class Logger<T> : ILogger<T>
	{
		private readonly ILog _log;

		public Logger()
		{
			// The lookup by repository name keeps this logger out of the default repository, and
			// the first Logger constructed anywhere triggers the repository's creation.
			_log = LogManager.GetLogger(LogRepository.Instance.Name, typeof(T).FullName);
		}

		public void Debug(Func<string> message)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(message());
		}

		public void Debug(Func<string> message, Exception exception)
		{
			if (_log.IsDebugEnabled)
				_log.Debug(message(), exception);
		}

		public void Info(Func<string> message)
		{
			if (_log.IsInfoEnabled)
				_log.Info(message());
		}

		public void Warn(Func<string> message)
		{
			if (_log.IsWarnEnabled)
				_log.Warn(message());
		}

		public void Warn(Func<string> message, Exception exception)
		{
			if (_log.IsWarnEnabled)
				_log.Warn(message(), exception);
		}

		public void Error(Func<string> message)
		{
			if (_log.IsErrorEnabled)
				_log.Error(message());
		}

		public void Error(Func<string> message, Exception exception)
		{
			if (_log.IsErrorEnabled)
				_log.Error(message(), exception);
		}

		public void Fatal(Func<string> message)
		{
			if (_log.IsFatalEnabled)
				_log.Fatal(message());
		}

		public void DebugFormat(string format, params object[] args)
		{
			_log.DebugFormat(format, args);
		}

		public void InfoFormat(string format, params object[] args)
		{
			_log.InfoFormat(format, args);
		}

		public void WarnFormat(string format, params object[] args)
		{
			_log.WarnFormat(format, args);
		}

		public void ErrorFormat(string format, params object[] args)
		{
			_log.ErrorFormat(format, args);
		}
	}

	/// <summary>
	/// The add-in's log4net repository, shared by every Logger&lt;T&gt; and configured on first use.
	/// </summary>
	internal static class LogRepository
	{
		private const string RepositoryName = "SolroZo.Outlook";
		private const string LogFileName = "SolroZo.Outlook.log";

		/// <summary>
		/// Passing true makes the Lazy thread-safe, so Create runs at most once even when loggers
		/// are built on several threads at the same time.
		/// </summary>
		private static readonly Lazy<ILoggerRepository> _instance = new Lazy<ILoggerRepository>(Create, true);

		public static ILoggerRepository Instance => _instance.Value;

		/// <summary>
		/// %LOCALAPPDATA%\SolroZo\Outlook\SolroZo.Outlook.log
		/// </summary>
		public static string LogFilePath => Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolroZo", "Outlook", LogFileName);

		private static ILoggerRepository Create()
		{
			// A repository with this name may already exist in the process, and CreateRepository
			// refuses a duplicate name, so an existing one is reused as it is, without adding a
			// second appender.
			ILoggerRepository existing = LogManager.GetAllRepositories().FirstOrDefault(r => r.Name == RepositoryName);
			if (existing != null)
			{
				return existing;
			}

			ILoggerRepository repository = LogManager.CreateRepository(RepositoryName);

			PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
			// log4net options take effect only after ActivateOptions, so the layout and the
			// appender must both be activated before Configure.
			layout.ActivateOptions();

			// MinimalLock opens the file only for each write, so another process can also append.
			// Rolling at 10 MB with five backups caps the logs at about 60 MB.
			RollingFileAppender appender = new RollingFileAppender
			{
				File = LogFilePath,
				AppendToFile = true,
				RollingStyle = RollingFileAppender.RollingMode.Size,
				MaximumFileSize = "10MB",
				MaxSizeRollBackups = 5,
				StaticLogFileName = true,
				LockingModel = new FileAppender.MinimalLock(),
				Layout = layout,
			};
			appender.ActivateOptions();

			BasicConfigurator.Configure(repository, appender);
			return repository;
		}
	}
}
