/*
 * Tests the path from data changes to stored business events, and from there through alarm rules
 * to notifications. Data is written through "DataServiceRest/" as user "writer", and the endpoint
 * stores a business event for each change. The events stay in storage until Server.ProcessEvents
 * runs them against alarm rules, which the tests create directly through repositories. xUnit
 * builds a new instance per test, so the constructor's ProcessEvents call clears out events left
 * by earlier tests. StoredEvents therefore sees only what the current test writes. Measurement,
 * CreatePart and Package are public static, and RuleTypeTests builds its measurements with
 * Measurement.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using log4net;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Processing;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Events;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests
{
	public class ProcessingTests : IClassFixture<ServerFixture>
	{
		/// <summary>
		/// The uuid under which a rule refers to the demo rule definition. The fixture starts the
		/// server with includeDemoAlarmRuleDefinition set, and rules using this uuid produce
		/// notifications of type "Example".
		/// </summary>
		public static readonly Guid ExampleDefinition = new Guid("62D9CE51-0265-4BB6-9A1C-7EEF3CDF6AD5");

		private readonly ServerFixture _Server;

		public ProcessingTests(ServerFixture server)
		{
			_Server = server;
			_Server.Server.ProcessEvents();
		}

		/// <summary>
		/// Fails the test unless the data endpoint answers 200. The message carries the path,
		/// status and body.
		/// </summary>
		private void Write(HttpMethod method, string path, string json = null)
		{
			var (status, body) = _Server.Send("writer", method, "DataServiceRest/" + path, json);
			Assert.True(status == HttpStatusCode.OK, $"{path}: {status} {body}");
		}

		/// <summary>
		/// Builds the JSON of one measurement with a timestamp attribute on a fixed day at the
		/// given hour, and one value for one characteristic. The "00" format pads the hour, so 3
		/// becomes "03". The invariant culture keeps a decimal point in the JSON number, so 0.5 is
		/// written "0.5" and never "0,5".
		/// </summary>
		public static string Measurement(Guid uuid, Guid part, Guid characteristic, double value, int hour = 0)
			=> $"{{\"uuid\":\"{uuid}\",\"partUuid\":\"{part}\",\"attributes\":[{{\"key\":4,\"value\":\"2024-01-01T{hour:00}:00:00Z\"}}],"
				+ $"\"characteristics\":[{{\"uuid\":\"{characteristic}\",\"value\":{{\"attributes\":[{{\"key\":1,\"value\":\"{value.ToString(CultureInfo.InvariantCulture)}\"}}]}}}}]}}";

		/// <summary>
		/// Writes a part at "P:/name/" and a characteristic at "PC:/name/C1/" below it, which
		/// stores a PartCreated and a CharacteristicCreated event. The response statuses are not
		/// checked here.
		/// </summary>
		public static (Guid Part, Guid Characteristic) CreatePart(ServerFixture server, string name)
		{
			var part = Guid.NewGuid();
			var characteristic = Guid.NewGuid();
			server.Send("writer", HttpMethod.Post, "DataServiceRest/parts", $"[{{\"uuid\":\"{part}\",\"path\":\"P:/{name}/\"}}]");
			server.Send("writer", HttpMethod.Post, "DataServiceRest/characteristics", $"[{{\"uuid\":\"{characteristic}\",\"path\":\"PC:/{name}/C1/\"}}]");
			return (part, characteristic);
		}

		/// <summary>
		/// Reads every event still waiting in storage; after processing this is expected to be
		/// empty.
		/// </summary>
		private IBusinessEvent[] StoredEvents() => new BusinessEventRepository(_Server.Server.Connection.CreateConnection("Tests")).GetAllEvents().ToArray();

		/// <summary>
		/// Stores a rule directly in the repository, bypassing AlarmServiceRest, with English as
		/// its language and no property settings.
		/// </summary>
		private void CreateRule(string owner, Guid part, Guid definition, AlarmRuleStatus status = AlarmRuleStatus.Active)
		{
			new AlarmRuleRepository(_Server.Server.Connection.CreateConnection("Tests")).CreateAlarmRule(new AlarmRuleInfoBuilder
			{
				Uuid = Guid.NewGuid(), Name = "rule", Owner = owner, PartUuid = part, RuleUuid = definition, Status = status,
				Language = CultureInfo.GetCultureInfo("en"), PropertyConfiguration = ImmutableDictionary<string, PropertyValue>.Empty
			}.ToImmutable());
		}

		[Fact]
		public void DataChangesThroughTheEndpointStoreBusinessEvents()
		{
			// The events from CreatePart come first in the expected list, since the constructor
			// cleared out older ones.
			var (part, characteristic) = CreatePart(_Server, "Events");
			var measurement = Guid.NewGuid();
			Write(HttpMethod.Post, "measurements", "[" + Measurement(measurement, part, characteristic, 1) + "]");
			Write(HttpMethod.Put, "measurements", "[" + Measurement(measurement, part, characteristic, 2) + "]");
			Write(HttpMethod.Delete, "measurements?measurementUuids=" + measurement);
			// Changing an attribute of the characteristic is what yields CharacteristicUpdated.
			Write(HttpMethod.Put, "characteristics", $"[{{\"uuid\":\"{characteristic}\",\"path\":\"PC:/Events/C1/\",\"attributes\":[{{\"key\":2110,\"value\":\"1\"}}]}}]");
			Write(HttpMethod.Delete, "characteristics?charUuids=" + characteristic);
			Write(HttpMethod.Delete, "parts?partUuids=" + part);

			// The eight stored event types must match this exact order, one per write, including
			// the two from CreatePart.
			Assert.Equal(new[]
			{
				BusinessEventType.PartCreated, BusinessEventType.CharacteristicCreated, BusinessEventType.MeasurementCreated, BusinessEventType.MeasurementUpdated,
				BusinessEventType.MeasurementDeleted, BusinessEventType.CharacteristicUpdated, BusinessEventType.CharacteristicDeleted, BusinessEventType.PartDeleted
			}.Select(t => t.ToString()), StoredEvents().Select(e => e.Type.ToString()));
			// Events one to four (CharacteristicCreated and the three measurement events) must all
			// resolve to the part the characteristic and measurement belong to.
			Assert.All(StoredEvents().Skip(1).Take(4), e => Assert.Equal(part, e.GetPartUuid()));
		}

		[Fact]
		public void ExampleRuleNotifiesItsOwnerAndAnInactiveRuleNothing()
		{
			var (part, characteristic) = CreatePart(_Server, "Example");
			// Processes the creation events before any rule exists, so the count checked below
			// covers only the measurement.
			_Server.Server.ProcessEvents();
			CreateRule("owner", part, ExampleDefinition);
			CreateRule("idle", part, ExampleDefinition, AlarmRuleStatus.Inactive);

			Write(HttpMethod.Post, "measurements", "[" + Measurement(Guid.NewGuid(), part, characteristic, 1) + "]");
			// Exactly one event, the MeasurementCreated, is processed. The active rule turns it
			// into one notification for "owner", and the inactive rule gives "idle" nothing.
			Assert.Equal(1, _Server.Server.ProcessEvents());

			var notification = _Server.Get("owner", "NotificationServiceRest/notifications").Single();
			Assert.StartsWith("Demo: This notification was created, since MeasurementCreated happened on part", (string)notification["subject"]);
			Assert.Equal("Example", (string)notification["type"]);
			Assert.Empty(_Server.Get("idle", "NotificationServiceRest/notifications"));
			Assert.Empty(StoredEvents());
		}

		[Fact]
		public void EventsAreGroupedPerPartAndRenamesCarryBothPaths()
		{
			var (first, firstCharacteristic) = CreatePart(_Server, "GroupA");
			var (second, secondCharacteristic) = CreatePart(_Server, "GroupB");
			_Server.Server.ProcessEvents();

			var measurements = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
			// One POST carries three measurements: two on the first part at hours 0 and 2, and one
			// on the second part at hour 1.
			Write(HttpMethod.Post, "measurements", "[" + Measurement(measurements[0], first, firstCharacteristic, 1) + "," + Measurement(measurements[1], second, secondCharacteristic, 1, 1)
				+ "," + Measurement(measurements[2], first, firstCharacteristic, 1, 2) + "]");
			Write(HttpMethod.Put, "parts", $"[{{\"uuid\":\"{second}\",\"path\":\"P:/GroupC/\"}}]");

			var events = StoredEvents();
			// ToDictionary throws on a repeated key, so this also checks that the store holds one
			// MeasurementsCreatedEvent per part, with the ids of that part grouped inside it.
			var created = events.OfType<MeasurementsCreatedEvent>().ToDictionary(e => e.ParentPartId, e => e.MeasurementIds.OrderBy(u => u).ToArray());
			Assert.Equal(new[] { measurements[0], measurements[2] }.OrderBy(u => u), created[first]);
			Assert.Equal(new[] { measurements[1] }, created[second]);
			var renamed = events.OfType<PartRenamedEvent>().Single();
			// The rename event carries both paths in order: the path before the PUT, then the path
			// after it.
			Assert.Equal(new[] { "P:/GroupB/", "P:/GroupC/" }, new[] { renamed.OldPath, renamed.NewPath });
			// After the earlier clear-out, the PartDeleted and PartCreated events present here
			// come from this test's writes.
			Assert.Contains(events, e => e.Type == BusinessEventType.PartDeleted);
			Assert.Contains(events, e => e.Type == BusinessEventType.PartCreated);
		}

		[Fact]
		public void AFailingRuleDoesNotStopTheOthers()
		{
			var (part, characteristic) = CreatePart(_Server, "Failing");
			_Server.Server.ProcessEvents();
			var scripted = Guid.NewGuid();
			// Stores a definition whose package holds only a manifest, built by Package, under a
			// new uuid.
			new AlarmRuleDefinitionRepository(_Server.Server.Connection.CreateConnection("Tests")).CreateAlarmRuleDefinitionBinary(new AlarmRuleDefinitionBinary(scripted, Package()));
			// Both rules belong to "failing" and watch the same part. The scripted one yields no
			// notification while the example rule still does, giving exactly one notification. The
			// event store ends up empty either way.
			CreateRule("failing", part, scripted);
			CreateRule("failing", part, ExampleDefinition);

			Write(HttpMethod.Post, "measurements", "[" + Measurement(Guid.NewGuid(), part, characteristic, 1) + "]");
			_Server.Server.ProcessEvents();

			Assert.Single(_Server.Get("failing", "NotificationServiceRest/notifications"));
			Assert.Empty(StoredEvents());
		}

		/// <summary>
		/// A processing service that throws for PartCreated and records the type of every other
		/// event it receives.
		/// </summary>
		private sealed class FailingOnPartCreated(List<BusinessEventType> processed) : IEventProcessingService
		{
			public void Process(IBusinessEvent businessEvent)
			{
				if (businessEvent.Type == BusinessEventType.PartCreated)
					throw new InvalidOperationException("Processing failed.");
				processed.Add(businessEvent.Type);
			}
		}

		[Fact]
		public void AnEventWhoseProcessingFailsIsDroppedAndTheLaterOnesAreProcessed()
		{
			var connection = _Server.Server.Connection.CreateConnection("Tests");
			CreatePart(_Server, "Dropped");
			var processed = new List<BusinessEventType>();
			// Builds a separate loop with the throwing service in place of the real one, sharing
			// the test connection. The loop is disposed after one ProcessEvents call.
			using (var loop = new EventProcessingLoop(new BusinessEventRepository(connection), new FailingOnPartCreated(processed),
				new InspectionPlanCacheController(new InspectionPlanCache(), connection), TimeSpan.FromHours(1), LogManager.GetLogger(typeof(ProcessingTests))))
				Assert.Equal(2, loop.ProcessEvents());

			// Only CharacteristicCreated reached the service. The store is empty afterwards, so
			// the failed event was removed as well and not kept for another attempt.
			Assert.Equal(BusinessEventType.CharacteristicCreated, Assert.Single(processed));
			Assert.Empty(StoredEvents());
		}

		/// <summary>
		/// Builds an in-memory zip holding only a "manifest.json" entry that names the rule, its
		/// version, display names and category.
		/// </summary>
		public static byte[] Package(string name = "Scripted", string version = "1.0.0")
		{
			using (var stream = new MemoryStream())
			{
				// The archive leaves the stream open and is disposed before ToArray. Disposing the
				// archive writes out the zip's closing directory, so the returned bytes form a
				// complete archive.
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
				using (var writer = new StreamWriter(zip.CreateEntry("manifest.json").Open(), Encoding.UTF8))
					writer.Write($"{{\"name\":\"{name}\",\"version\":\"{version}\",\"displayName\":{{\"en\":\"{name} rule\",\"de\":\"{name}-Regel\"}},\"description\":\"A scripted rule\",\"category\":\"Scripts\"}}");
				return stream.ToArray();
			}
		}
	}
}
