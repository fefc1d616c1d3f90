using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;

using Npgsql;

namespace ElvoZo
{
	/// <summary>
	/// The one connection to the database that every view shares, and the program's log file.
	/// </summary>
	public static class Server
	{
		private static NpgsqlConnection conn = new NpgsqlConnection (ConfigurationManager.ConnectionStrings["talmelia"].ConnectionString);

		public static Version AppVersion {
			get { return Assembly.GetExecutingAssembly ().GetName ().Version; }
		}

		public static void Connect ()
		{
			if (conn.State != ConnectionState.Open) {
				conn.Open ();
			}
		}

		public static void Close ()
		{
			conn.Close ();
		}

		/// <summary>
		/// Connects first, since a caller may have closed the connection in the meantime.
		/// </summary>
		public static NpgsqlCommand Command (string sql)
		{
			Connect ();
			return new NpgsqlCommand (sql, conn);
		}

		public static NpgsqlDataAdapter DataAdapter (string sql)
		{
			Connect ();
			return new NpgsqlDataAdapter (sql, conn);
		}

		/// <summary>
		/// Appends a timestamped line to elvozo.log in the working directory.
		/// </summary>
		public static void Log (string format, params object[] args)
		{
			File.AppendAllText ("elvozo.log", String.Format ("[{0} {1}] {2}{3}", DateTime.Now.ToShortDateString (), DateTime.Now.ToLongTimeString (),
			                                                 String.Format (format, args), Environment.NewLine));
		}
	}
}
