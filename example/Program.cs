/*
 * Runs the LogDB_v3 data source from the command line. The database file and any extra tag=value
 * arguments become one parameter string in angle brackets. Loader events print as they are posted,
 * then every imported event prints, and the count or an error name ends the run.
 */
using System;
using System.Linq;

using RALDARA.Utilities;

using LogUtils.Base;
using LogUtils.DataSource;
using LogUtils.DataSource.LogDB_v3;

namespace LogUtilsLib.Example
{
	/// <summary>
	/// Does the host's part for the DataSourceLoader plug-in: builds the parameter bag, listens to
	/// the loader's events, imports and prints the events.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- <database file> [tag=value ...]");
				return 1;
			}
			// For "log.db a=1" this gives "<filename=log.db><a=1>".
			string parameters = "<filename=" + args[0] + ">" + string.Concat(args.Skip(1).Select(a => "<" + a + ">"));

			DataSourceLoader loader = new DataSourceLoader(new LogDB_v3());
			RALDARA.Events.Events events = new RALDARA.Events.Events();
			events.Posted += (name, kind, desc, data) => Console.WriteLine(kind + " " + name + ": " + desc + (data == null ? "" : " " + data));
			loader.events = events;
			loader.Init(null);
			loader.LoadFile(args[0], parameters);

			LogEventList list;
			int count = loader.CreateLogEventList(out list);
			for (int i = 0; list != null && i < list.Count; i++)
			{
				Console.WriteLine(list[i].Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + list[i].Description.Name
					+ " " + string.Join(" ", list[i].GetDataArrayStrings()));
			}
			if (count < 0)
			{
				// A negative count prints as its enum name, so -9 prints E_DB_CONNECTION_FAILED.
				Console.WriteLine("error: " + (ERROR_CODES)count);
				return 1;
			}
			Console.WriteLine(count + " events");
			return 0;
		}
	}
}
