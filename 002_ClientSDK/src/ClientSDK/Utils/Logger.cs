/*
 * Routes log, warning, error and exception messages through four replaceable static delegates that
 * default to writing to the console. AssignLogger swaps all four at once, while DisableLogger
 * silences only the plain log channel, leaving warnings, errors and exceptions active.
 */
using System;

namespace ClientSDK.Utils
{
	public class Logger
	{
		public static void AssignLogger(Logger.LogDelegate logger, Logger.LogDelegate warningLogger, Logger.LogDelegate errorLogger, Logger.ExceptionLogDelegate exceptionLogger)
		{
			// Passing null for any delegate makes the matching log call throw
			// NullReferenceException later.
			Logger._logger = logger;
			Logger._warningLogger = warningLogger;
			Logger._errorLogger = errorLogger;
			Logger._exceptionLogger = exceptionLogger;
		}

		public static void DisableLogger()
		{
			Logger._logger = delegate(string message)
			{
			};
		}

		public static void Log(object message)
		{
			// A null message throws here, since ToString is called before the delegate runs.
			Logger._logger(message.ToString());
		}

		public static void LogWarning(object message)
		{
			Logger._warningLogger(message.ToString());
		}

		public static void LogError(object message)
		{
			Logger._errorLogger(message.ToString());
		}

		public static void LogException(Exception exception)
		{
			Logger._exceptionLogger(exception);
		}

		private static Logger.LogDelegate _logger = delegate(string message)
		{
			Console.WriteLine(message);
		};

		private static Logger.LogDelegate _warningLogger = delegate(string message)
		{
			Console.WriteLine(message);
		};

		private static Logger.LogDelegate _errorLogger = delegate(string message)
		{
			Console.WriteLine(message);
		};

		private static Logger.ExceptionLogDelegate _exceptionLogger = delegate(Exception exception)
		{
			Console.WriteLine(exception.ToString());
		};

		public delegate void LogDelegate(string message);

		public delegate void ExceptionLogDelegate(Exception exception);
	}
}
