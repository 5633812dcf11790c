// Starts the OSCI Transport stand-in: OsciServer.exe PORT (0 picks a free port).
using System;
using System.Threading;

namespace OsciServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var server = new OsciServer();
			server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
			Console.WriteLine("OSCI stand-in listening on port {0}; WSDL: {1}", server.Port, server.WsdlUri);
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
		}
	}
}
