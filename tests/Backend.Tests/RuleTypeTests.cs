/*
 * Tests each built-in rule type the way a user would set it up. Setup creates a fresh user, part
 * and characteristic, processes their creation events, and posts one rule of the given type with
 * its settings to AlarmServiceRest. Measure writes values one hour apart through the data endpoint
 * and runs event processing right away, so the tests can read notifications immediately. Each test
 * first sees the notifications a run of values produces, then updates or deletes measurements to
 * see the notification shrink, change or vanish. The rule-type uuids are passed as the rule's
 * ruleUuid.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;
using Xunit;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests
{
	/// <summary>The built-in rule types as a user sets them up: a rule on a part through AlarmServiceRest, measurements through the data endpoint.</summary>
	public class RuleTypeTests : IClassFixture<ServerFixture>
	{
		private const string LimitUsage = "881B7456-AABE-4D5B-9A12-15B14562AB97", Trend = "FBD89221-AE45-4743-A76A-976B69A8C6D9", Oscillation = "825BA4F5-7816-4642-910E-9ECE953273DB";
		private const string MeasuredValueStatus = "E4E03EE3-D591-4018-960D-F081F79142AE", MeasurementStatus = "429AD724-7ADE-48C0-A7F1-19D17B4E4E98";

		private readonly ServerFixture _Server;
		/// <summary>
		/// Set by Setup. Each test gets a new class instance from xUnit, so these values never
		/// carry over between tests.
		/// </summary>
		private string _User;
		private Guid _Part, _Characteristic;

		public RuleTypeTests(ServerFixture server)
		{
			_Server = server;
		}

		/// <summary>A part with one characteristic: nominal 0, tolerance ±1, control limits ±0.5; and the user's rule on it.</summary>
		private void Setup(string definition, string settings)
		{
			_User = "user" + Guid.NewGuid().ToString("N");
			(_Part, _Characteristic) = (Guid.NewGuid(), Guid.NewGuid());
			Send(HttpMethod.Post, "DataServiceRest/parts", $"[{{\"uuid\":\"{_Part}\",\"path\":\"P:/{_User}/\"}}]");
			Send(HttpMethod.Post, "DataServiceRest/characteristics", $"[{{\"uuid\":\"{_Characteristic}\",\"path\":\"PC:/{_User}/C1/\",\"attributes\":["
				+ "{\"key\":2101,\"value\":\"0\"},{\"key\":2110,\"value\":\"-1\"},{\"key\":2111,\"value\":\"1\"},{\"key\":8012,\"value\":\"-0.5\"},{\"key\":8013,\"value\":\"0.5\"}]}]");
			// Processes the part and characteristic creation before the rule exists, so later
			// processing sees only measurement events.
			_Server.Server.ProcessEvents();
			// Creating a rule answers 201, not 200. The settings text is placed verbatim inside
			// "propertyConfiguration".
			Assert.Equal(HttpStatusCode.Created, Send(HttpMethod.Post, "AlarmServiceRest/rules",
				$"{{\"uuid\":\"{Guid.NewGuid()}\",\"name\":\"rule\",\"partUuid\":\"{_Part}\",\"ruleUuid\":\"{definition}\",\"status\":\"Active\",\"language\":\"en\",\"propertyConfiguration\":{{{settings}}}}}"));
		}

		/// <summary>
		/// Sends as the current test user and accepts either 200 or 201. Any other status fails
		/// with the path, status and body.
		/// </summary>
		private HttpStatusCode Send(HttpMethod method, string path, string json)
		{
			var (status, body) = _Server.Send(_User, method, path, json);
			Assert.True(status == HttpStatusCode.OK || status == HttpStatusCode.Created, $"{path}: {status} {body}");
			return status;
		}

		/// <summary>
		/// Writes one typed setting entry. For example, Setting("K", "Int32", 80) gives
		/// "K":{"type":"Int32","value":80}, and a string value is quoted by JToken.
		/// </summary>
		private static string Setting(string key, string type, object value) => $"\"{key}\":{{\"type\":\"{type}\",\"value\":{JToken.FromObject(value).ToString(Newtonsoft.Json.Formatting.None)}}}";

		/// <summary>Writes measurements one hour apart, each with one value; returns their uuids.</summary>
		private Guid[] Measure(HttpMethod method, int firstHour, params double[] values)
		{
			var uuids = values.Select(_ => Guid.NewGuid()).ToArray();
			Measure(method, uuids, firstHour, values);
			return uuids;
		}

		/// <summary>
		/// Measurement i gets hour firstHour + i. Callers continue the hours across calls so
		/// timestamps keep rising. The uuid array lets a PUT update existing measurements in place.
		/// </summary>
		private void Measure(HttpMethod method, Guid[] uuids, int firstHour, params double[] values)
		{
			Send(method, "DataServiceRest/measurements", "[" + string.Join(",", values.Select((v, i) => ProcessingTests.Measurement(uuids[i], _Part, _Characteristic, v, firstHour + i))) + "]");
			_Server.Server.ProcessEvents();
		}

		private JToken[] Notifications() => _Server.Get(_User, "NotificationServiceRest/notifications").ToArray();

		/// <summary>
		/// Sorted, so comparisons do not depend on the order in which the server lists the uuids.
		/// </summary>
		private Guid[] MeasurementsOf(JToken notification) => notification["measurementUuids"].Select(u => (Guid)u).OrderBy(u => u).ToArray();

		[Fact]
		public void LimitUsageNotifiesRunsAboveTheMaximumAndKeepsOneNotificationPerRun()
		{
			Setup(LimitUsage, Setting("PiWeb.Config.Measurement.MaxLimitUsage", "Int32", 80) + "," + Setting("PiWeb.Config.Measurement.Limit", "String", "MinMax"));
			// The expectation treats 0.9 and -0.95 as beyond the maximum of 80 and 0.1 and 0.2 as
			// within it. The two neighbours form one run, and so one notification.
			var measurements = Measure(HttpMethod.Post, 0, 0.1, 0.9, -0.95, 0.2);

			var notification = Notifications().Single();
			Assert.Equal("LimitUsage", (string)notification["type"]);
			Assert.Equal(new[] { _Part }, notification["partUuids"].Select(u => (Guid)u));
			Assert.Equal(measurements.Skip(1).Take(2).OrderBy(u => u), MeasurementsOf(notification));

			// Changing the third measurement to 0.3 cuts the run down to the second one. The same
			// single notification remains with fewer measurements.
			Measure(HttpMethod.Put, new[] { measurements[2] }, 2, 0.3);
			Assert.Equal(new[] { measurements[1] }, MeasurementsOf(Notifications().Single()));

			// Deleting the last measurement of the run removes the notification entirely.
			Send(HttpMethod.Delete, "DataServiceRest/measurements?measurementUuids=" + measurements[1], null);
			_Server.Server.ProcessEvents();
			Assert.Empty(Notifications());
		}

		[Fact]
		public void TrendNeedsTheMinimumNumberOfRisingValues()
		{
			Setup(Trend, Setting("PiWeb.Config.Measurement.Count", "Int32", 4));
			// Three rising values stay below the required count of four.
			var measurements = Measure(HttpMethod.Post, 0, 0.1, 0.2, 0.3);
			Assert.Empty(Notifications());

			// Adding 0.4 at hour 3 makes four rising values, and the following drop to 0.0 is not
			// part of the run.
			measurements = measurements.Concat(Measure(HttpMethod.Post, 3, 0.4, 0.0)).ToArray();
			var notification = Notifications().Single();
			Assert.Equal("Trend", (string)notification["type"]);
			Assert.Equal(measurements.Take(4).OrderBy(u => u), MeasurementsOf(notification));
		}

		[Fact]
		public void OscillationNeedsTheMinimumNumberOfAlternatingValues()
		{
			Setup(Oscillation, Setting("PiWeb.Config.Measurement.Count", "Int32", 5));
			// The last step rises again (0.3 to 0.4), so the five values do not alternate.
			var measurements = Measure(HttpMethod.Post, 0, 0.1, 0.3, 0.1, 0.3, 0.4);
			Assert.Empty(Notifications());

			// With 0.2 in place of 0.4 the steps go up, down, up, down, and all five measurements
			// are reported.
			Measure(HttpMethod.Put, new[] { measurements[4] }, 4, 0.2);
			var notification = Notifications().Single();
			Assert.Equal("Oscillation", (string)notification["type"]);
			Assert.Equal(measurements.OrderBy(u => u), MeasurementsOf(notification));
		}

		[Fact]
		public void MeasuredValueStatusNotifiesRunsInTheChosenRange()
		{
			Setup(MeasuredValueStatus, Setting("PiWeb.Config.Measurement.NotableValuePolicy", "String", "AgainstYellowRange"));
			// The expectation treats 0.7, 1.5 and 0.6 as notable and 0.0 and 0.1 as not. The value
			// 0.1 splits them into two runs, {0.7, 1.5} and {0.6}, each with its own notification.
			var measurements = Measure(HttpMethod.Post, 0, 0.0, 0.7, 1.5, 0.1, 0.6);

			var notifications = Notifications().OrderBy(n => (DateTime)n["created"]).ToArray();
			Assert.Equal(2, notifications.Length);
			Assert.All(notifications, n => Assert.Equal("MeasuredValueStatus", (string)n["type"]));
			Assert.Contains(notifications, n => MeasurementsOf(n).SequenceEqual(measurements.Skip(1).Take(2).OrderBy(u => u)));
			Assert.Contains(notifications, n => MeasurementsOf(n).SequenceEqual(new[] { measurements[4] }));
		}

		[Fact]
		public void MeasurementStatusNotifiesMeasurementsWithEnoughNotableValues()
		{
			Setup(MeasurementStatus, Setting("PiWeb.Config.Measurement.ThresholdType", "String", "AbsoluteCount") + "," + Setting("PiWeb.Config.Measurement.AbsoluteThreshold", "Int32", 1));
			// With an absolute threshold of one notable value, only the measurement with 1.7
			// qualifies.
			var measurements = Measure(HttpMethod.Post, 0, 0.0, 1.7, 0.1);

			var notification = Notifications().Single();
			Assert.Equal("MeasurementStatus", (string)notification["type"]);
			Assert.Equal(new[] { measurements[1] }, MeasurementsOf(notification));
			Assert.Equal(new[] { _Characteristic }, notification["characteristicUuids"].Select(u => (Guid)u));

			// Changing that value to 0.2 leaves no notable value, and the notification is removed.
			Measure(HttpMethod.Put, new[] { measurements[1] }, 1, 0.2);
			Assert.Empty(Notifications());
		}
	
		[Fact]
		public void RulesReadTheStoredToleranceLimitsConfigurationOfTheDatabase()
		{
			// Under the stored configuration as it stands, 0.7 is not in the red range and no
			// notification appears.
			Setup(MeasuredValueStatus, Setting("PiWeb.Config.Measurement.NotableValuePolicy", "String", "AgainstRedRange"));
			Measure(HttpMethod.Post, 0, 0.7);
			Assert.Empty(Notifications());

			// Stores the tolerance-limits configuration file as raw data on the settings target,
			// and blocks until the write finishes.
			new StaticQualityDatabase(_Server.Server.Connection.CreateConnection("Tests")).RawDataServiceRest.CreateRawData(new RawDataInformation
			{
				Target = RawDataSettingsService.SettingsTarget, FileName = RawDataSettingsService.ToleranceLimitsConfigurationFileName, MimeType = "application/json"
			}, Encoding.UTF8.GetBytes("{\"RedRangeLimit\":\"All\"}")).Wait();
			// The next measurement is judged with the new stored configuration, so 0.8 now
			// produces a notification.
			Measure(HttpMethod.Post, 1, 0.8);
			Assert.Single(Notifications());
		}
	}
}
