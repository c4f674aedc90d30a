using System;
using System.Linq;
using System.Threading;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications
{
	public static class Program
	{
		/// <summary>
		/// Starts the notifications server at the address given as first argument (default http://127.0.0.1:8080/) and runs until stopped;
		/// the option --demo-alarm-rules offers the example alarm rule definition.
		/// </summary>
		public static int Main(string[] args)
		{
			var address = new Uri(args.FirstOrDefault(a => !a.StartsWith("--")) ?? "http://127.0.0.1:8080/");

			log4net.Config.BasicConfigurator.Configure();
			using (var server = new Server(address, args.Contains("--demo-alarm-rules")))
			{
				server.Start();
				Console.WriteLine($"Notifications server listening at {address}; press Ctrl+C to stop.");

				var stopped = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) =>
				{
					e.Cancel = true;
					stopped.Set();
				};
				stopped.WaitOne();
			}

			return 0;
		}
	}
}
