/*
 * Starts one server per test class on a loopback port and offers blocking HTTP helpers for the
 * tests. The port is found by letting a listener bind to port 0 and reading the port it was given.
 * The server runs with the demo rule definition and a one-hour processing interval. Send adds
 * Basic credentials for the given user, and Get returns the parsed JSON of a 200 response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests
{
	/// <summary>The server as its start joins it, on a free loopback port; the tests run the event processing themselves.</summary>
	public sealed class ServerFixture : IDisposable
	{
		public ServerFixture()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			Server = new Server(new Uri($"http://127.0.0.1:{port}/"), includeDemoAlarmRuleDefinition: true, processingInterval: TimeSpan.FromHours(1));
			Server.Start();
		}

		public Server Server { get; }

		public (HttpStatusCode Status, string Body) Send(string user, HttpMethod method, string path, string json = null)
		{
			using (var client = new HttpClient())
			using (var request = new HttpRequestMessage(method, new Uri(Server.Address, path)))
			{
				if (user != null)
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":secret")));
				if (json != null)
					request.Content = new StringContent(json, Encoding.UTF8, "application/json");
				var response = client.SendAsync(request).Result;
				return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
			}
		}

		public JToken Get(string user, string path)
		{
			var (status, body) = Send(user, HttpMethod.Get, path);
			// Turns any non-200 answer into an exception naming the path, status and body.
			if (status != HttpStatusCode.OK)
				throw new InvalidOperationException($"{path}: {status} {body}");
			return JToken.Parse(body);
		}

		public void Dispose() => Server.Dispose();
	}
}
