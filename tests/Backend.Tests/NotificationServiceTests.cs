/*
 * Tests the notification REST endpoints under "NotificationServiceRest/" against the running
 * server from ServerFixture. Each test seeds rows straight into storage through Create, which uses
 * NotificationRepository and not the HTTP API. It then reads, filters, pages, updates and deletes
 * those rows over HTTP as a named user. Within the class each test works as a user name no other
 * test here uses, or as a fresh random one, so a listing shows only that test's rows. Subjects
 * reduces a listing to its subject strings so assertions stay short.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests
{
	/// <summary>
	/// xUnit builds one ServerFixture for all tests of this class and hands it to each new test
	/// instance, so every test talks to the same server and database.
	/// </summary>
	public class NotificationServiceTests : IClassFixture<ServerFixture>
	{
		/// <summary>
		/// The trailing slash lets endpoint names be appended by plain string concatenation before
		/// ServerFixture.Send resolves the path against the server address.
		/// </summary>
		private const string Path = "NotificationServiceRest/";
		private readonly ServerFixture _Server;

		public NotificationServiceTests(ServerFixture server)
		{
			_Server = server;
		}

		/// <summary>
		/// Stores one notification for the given user and returns the object so tests can use its
		/// Uuid. Created and SyncTimestamp get the same value, either the given time or now. With
		/// no part, PartUuids is an empty array. The fixed "When" property is what lets a test
		/// check its "DateTime" data type.
		/// </summary>
		private Notification Create(string user, string subject, AlarmService.Priority priority = AlarmService.Priority.Low, DateTimeOffset? created = null, Guid? part = null)
		{
			var notification = new Notification(subject, "message", new[] { new NotificationProperty("When", new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.Zero)) })
			{
				Type = "Test",
				Source = "Tests",
				Priority = priority,
				Created = created ?? DateTimeOffset.UtcNow,
				SyncTimestamp = created ?? DateTimeOffset.UtcNow,
				PartUuids = part == null ? new Guid[0] : new[] { part.Value }
			};
			// Opens a new connection on each call and writes the notification under the given
			// user.
			new NotificationRepository(_Server.Server.Connection.CreateConnection("Tests")).CreateNotifications(new[] { notification }, user);
			return notification;
		}

		/// <summary>
		/// The query is appended verbatim, so callers pass the leading "?" and escape filter text
		/// themselves. Get throws on any status other than 200, so a failing listing surfaces as an
		/// exception rather than an empty array.
		/// </summary>
		private string[] Subjects(string user, string query) => _Server.Get(user, Path + "notifications" + query).Select(n => (string)n["subject"]).ToArray();

		[Fact]
		public void InterfaceAndSynchronizationInformation()
		{
			// A request with no user reaches the version list at the service root.
			Assert.Equal("1.3.1", (string)_Server.Get(null, Path)["supportedVersions"][0]);
			var info = _Server.Get("sync", Path + "synchronizationInformation");
			// Server and test share a machine clock, so the reported server time must lie within a
			// minute of local UTC.
			Assert.True(Math.Abs((DateTime.UtcNow - (DateTime)info["currentServerTime"]).TotalMinutes) < 1);
			Assert.NotNull(info["earliestKnownDeletedNotificationDate"]);
		}

		[Fact]
		public void GetsNotificationsByFilterPageAndUuid()
		{
			var part = Guid.NewGuid();
			var first = Create("reader", "first", AlarmService.Priority.High, DateTimeOffset.UtcNow.AddHours(-2), part);
			Create("reader", "second", AlarmService.Priority.Low, DateTimeOffset.UtcNow.AddHours(-1));

			// Only "first" is both High priority and attached to the part. "second" has Low
			// priority and no parts, so it fails both conditions.
			Assert.Equal(new[] { "first" }, Subjects("reader", "?filter=" + Uri.EscapeDataString($"priority = High and parts = {part}")));

			var single = _Server.Get("reader", Path + "notifications/" + first.Uuid);
			Assert.Equal("High", (string)single["priority"]);
			Assert.Equal("DateTime", (string)single["properties"][0]["dataType"]);
			// A uuid that was never stored yields 404 rather than an empty body.
			Assert.Equal(HttpStatusCode.NotFound, _Server.Send("reader", HttpMethod.Get, Path + "notifications/" + Guid.NewGuid()).Status);

			// "Higher" is not a priority name, so the filter fails to parse. The server answers
			// 400 with the message checked below.
			var (status, body) = _Server.Send("reader", HttpMethod.Get, Path + "notifications?filter=" + Uri.EscapeDataString("priority = Higher"));
			Assert.Equal(HttpStatusCode.BadRequest, status);
			Assert.Contains("Invalid notification filter expression.", body);
		}

		[Fact]
		public void SetsTheReadMarkedAndChangedStateOfOneUser()
		{
			var notification = Create("marker", "to mark");

			// The PUT sets all three state flags at once for this user only.
			Assert.Equal(HttpStatusCode.OK, _Server.Send("marker", HttpMethod.Put, Path + "notifications/" + notification.Uuid, "{\"isRead\":true,\"isMarked\":true,\"isChanged\":false}").Status);

			var stored = _Server.Get("marker", Path + "notifications/" + notification.Uuid);
			Assert.Equal(new[] { true, true, false }, new[] { (bool)stored["isRead"], (bool)stored["isMarked"], (bool)stored["isChanged"] });
			// Each condition of the filter matches the state just stored: Read, Marked among the
			// listed values, and not Changed.
			Assert.Equal(new[] { "to mark" }, Subjects("marker", "?filter=" + Uri.EscapeDataString("readState = Read and markState in [Marked] and changeState != Changed")));
			// The notification belongs to "marker", so another user's update finds nothing and
			// gets 404.
			Assert.Equal(HttpStatusCode.NotFound, _Server.Send("other", HttpMethod.Put, Path + "notifications/" + notification.Uuid, "{\"isRead\":true}").Status);
		}

		[Fact]
		public void DeletesNotificationsAndListsWhatWasDeleted()
		{
			// Taken one second before the rows exist, in round-trip format, so every tombstone
			// created below falls after it.
			var since = DateTime.UtcNow.AddSeconds(-1).ToString("o");
			var one = Create("deleter", "one");
			var two = Create("deleter", "two");
			var three = Create("deleter", "three");

			Assert.Equal(HttpStatusCode.OK, _Server.Send("deleter", HttpMethod.Delete, Path + "notifications/" + one.Uuid).Status);
			// A second delete of the same uuid finds no row and gets 404.
			Assert.Equal(HttpStatusCode.NotFound, _Server.Send("deleter", HttpMethod.Delete, Path + "notifications/" + one.Uuid).Status);
			// Bulk delete takes a comma-separated uuid list in the query.
			Assert.Equal(HttpStatusCode.OK, _Server.Send("deleter", HttpMethod.Delete, Path + $"notifications?uuids={two.Uuid},{three.Uuid}").Status);
			Assert.Equal(HttpStatusCode.BadRequest, _Server.Send("deleter", HttpMethod.Delete, Path + "notifications?uuids=nonsense").Status);

			Assert.Empty(Subjects("deleter", ""));
			var deleted = _Server.Get("deleter", Path + "deletedNotifications?since=" + Uri.EscapeDataString(since)).Select(u => (Guid)u).ToArray();
			// Both sides are sorted, so the order in which the server lists deleted uuids does not
			// matter.
			Assert.Equal(new[] { one.Uuid, two.Uuid, three.Uuid }.OrderBy(u => u), deleted.OrderBy(u => u));
			// The accepted "since" above ends in Z because it comes from a UTC DateTime in
			// round-trip format. This value has no zone designator and is refused with 400.
			Assert.Equal(HttpStatusCode.BadRequest, _Server.Send("deleter", HttpMethod.Get, Path + "deletedNotifications?since=2020-01-01T00:00:00").Status);
		}

		[Fact]
		public void RefusesARequestWithoutUserAndHidesOneUsersNotificationsFromAnother()
		{
			var notification = Create("owner", "private");

			// With a null user no Authorization header is sent, and the server answers 401.
			Assert.Equal(HttpStatusCode.Unauthorized, _Server.Send(null, HttpMethod.Get, Path + "notifications").Status);
			Assert.Empty(Subjects("stranger", ""));
			Assert.Equal(HttpStatusCode.NotFound, _Server.Send("stranger", HttpMethod.Get, Path + "notifications/" + notification.Uuid).Status);
			Assert.Equal(HttpStatusCode.NotFound, _Server.Send("stranger", HttpMethod.Delete, Path + "notifications/" + notification.Uuid).Status);
			// "OWNER" still sees the row stored for "owner", so user names match without regard to
			// case.
			Assert.Equal(new[] { "private" }, Subjects("OWNER", ""));
		}
	
		/// <summary>
		/// Every case runs against the same two rows: "rules" (Low, created now) and "old"
		/// (Critical, created in 1999). The priority cases only give these results if the filter
		/// ranks Low above High and Critical at or below High. For example, "rules" passes "not
		/// (priority &lt;= High)". The like pattern matches "ru"+"l"+"e"+"s", and the in-list
		/// matches "RULES" without regard to case. No row passes "type != 'Test'" because Create
		/// always sets Type to "Test".
		/// </summary>
		[Theory]
		[InlineData("subject like 'ru*e?'", "rules")]
		[InlineData("subject in ['RULES', 'none']", "rules")]
		[InlineData("subject > 'rul' and subject < 'rum'", "rules")]
		[InlineData("not (priority <= High) or created < '2000-01-01T00:00:00Z'", "rules,old")]
		[InlineData("priority >= Normal and created >= '2000-01-01T00:00:00Z'", "rules")]
		[InlineData("type != 'Test' or false", "")]
		public void FilterSelectsTheStoredRows(string filter, string expected)
		{
			// A fresh user per case keeps the rows of earlier cases out of this listing.
			var user = "filter" + Guid.NewGuid().ToString("N");
			Create(user, "rules", AlarmService.Priority.Low);
			Create(user, "old", AlarmService.Priority.Critical, new DateTimeOffset(1999, 1, 1, 0, 0, 0, TimeSpan.Zero));

			// RemoveEmptyEntries turns the empty expected string into an empty sequence.
			Assert.Equal(expected.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(x => x), Subjects(user, "?filter=" + Uri.EscapeDataString(filter)).OrderBy(x => x));
		}

		[Fact]
		public void PagesInCreationOrderAndBySyncTimestampWhenFiltered()
		{
			var start = DateTimeOffset.UtcNow.AddDays(-1);
			// Created times in minutes after start are n0=0, n1=0, n2=2, n3=0, n4=4. Even indices
			// get their own minute; odd ones share minute 0 with n0.
			var created = Enumerable.Range(0, 5).Select(i => Create("pager", "n" + i, created: start.AddMinutes(i % 2 == 0 ? i : 0))).ToList();

			// Asks for two rows at a time. For "nK" it sends afterUuid as the uuid of created[K],
			// so the next page starts after that row.
			string Page(string query, string after) => string.Join(",", Subjects("pager", $"?limit=2{query}" + (after == null ? "" : "&afterUuid=" + created[int.Parse(after.Substring(1))].Uuid)));

			// Newest first: n4 and n2. The three rows tied at minute 0 follow as n3, n1, n0,
			// latest inserted first.
			Assert.Equal("n4,n2", Page("", null));
			Assert.Equal("n3,n1", Page("", "n2"));
			Assert.Equal("n0", Page("", "n1"));
			var filter = "&filter=" + Uri.EscapeDataString($"syncTimestamp >= '{start.AddMinutes(1):o}'");
			// Only n4 and n2 have a timestamp at or after start plus one minute, so the page after
			// n2 is empty.
			Assert.Equal("n4,n2", Page(filter, null));
			Assert.Equal("", Page(filter, "n2"));
		}

		[Fact]
		public void RecreatingADeletedNotificationRemovesItsTombstone()
		{
			var notification = Create("tombstone", "again");
			var since = "deletedNotifications?since=" + Uri.EscapeDataString(DateTime.UtcNow.AddMinutes(-1).ToString("o"));
			_Server.Send("tombstone", HttpMethod.Delete, Path + "notifications/" + notification.Uuid);
			Assert.Single(_Server.Get("tombstone", Path + since));
			// Tombstones are kept per user, so another user sees none for the same time span.
			Assert.Empty(_Server.Get("someone", Path + since));

			// Storing the same notification again, with the same uuid, removes its tombstone and
			// brings the row back into the listing.
			new NotificationRepository(_Server.Server.Connection.CreateConnection("Tests")).CreateNotifications(new[] { notification }, "tombstone");

			Assert.Empty(_Server.Get("tombstone", Path + since));
			Assert.Equal(new[] { "again" }, Subjects("tombstone", ""));
		}
	}
}
