/*
 * Shared helpers for paths under App_Data, identifier quoting, logging and opening configured
 * database connections with parameterized commands.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Web;

namespace global.helper
{
	public static class Utils
	{
		public static string PathData(string file)
		{
			return Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", file);
		}

		public static string PathData(string folder, string file)
		{
			// The trailing separator keeps a sibling folder such as "Querys2" from passing the
			// prefix test. A file like "../x.sql" resolves outside the root and throws
			// FileNotFoundException.
			var root = Path.GetFullPath(PathData(folder)) + Path.DirectorySeparatorChar;
			var path = Path.GetFullPath(Path.Combine(root, file));
			if (!path.StartsWith(root))
				throw new FileNotFoundException(file);
			return path;
		}

		public static string Quote(string name)
		{
			// Embedded double quotes are doubled: a"b becomes "a""b".
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		public static void WriteLogToFile(string message, string file)
		{
			File.AppendAllText(PathData(string.IsNullOrEmpty(file) ? "log.txt" : file), message + Environment.NewLine);
		}

		public static DbConnection OpenConnection(string name)
		{
			// The name is looked up in the config connectionStrings section, and its ProviderName
			// picks the factory. The connection is returned open, and the caller must dispose it.
			var settings = ConfigurationManager.ConnectionStrings[name];
			var connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
			connection.ConnectionString = settings.ConnectionString;
			connection.Open();
			return connection;
		}

		public static DbCommand CreateCommand(DbConnection connection, string text, IDictionary<string, object> parameters)
		{
			var command = connection.CreateCommand();
			command.CommandText = text;
			foreach (var item in parameters)
			{
				var parameter = command.CreateParameter();
				// Keys are stored without the @ prefix, and null values are sent as DBNull.
				parameter.ParameterName = "@" + item.Key;
				parameter.Value = item.Value ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
			return command;
		}
	}
}
