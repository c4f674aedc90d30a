/*
 * Tests the alarm service's REST interface against one server that all tests of the class share
 * through an xUnit class fixture. It covers the interface information, built-in and scripted rule
 * definitions with their icons, the upload, replacement, download and deletion of rule packages,
 * and each user's own rules. Anonymous package and definition requests go through Raw, which sends
 * bytes with an optional Accept-Language header and returns status and body. Rule requests go
 * through the fixture's Send and Get, which take a user name. Some tests write package binaries
 * straight into the repository to check that the service follows what the database holds. Because
 * the server and its data outlive each test, most tests work on fresh uuids and give each rule
 * test its own user names.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests
{
	public class AlarmServiceTests : IClassFixture<ServerFixture>
	{
		/// <summary>
		/// Service prefix for every request path below; each path is resolved against the fixture
		/// server's address.
		/// </summary>
		private const string Path = "AlarmServiceRest/";
		/// <summary>
		/// Uuid that the assertions treat as the built-in "Limit usage" definition. Rule uses it as
		/// ruleUuid, and the package tests use it as a uuid that packages may not take.
		/// </summary>
		private static readonly Guid LimitUsage = new Guid("881B7456-AABE-4D5B-9A12-15B14562AB97");
		/// <summary>
		/// Uuid that the assertions treat as the built-in "Trend" definition, which one test
		/// overlays with a scripted package.
		/// </summary>
		private static readonly Guid Trend = new Guid("FBD89221-AE45-4743-A76A-976B69A8C6D9");
		private readonly ServerFixture _Server;

		public AlarmServiceTests(ServerFixture server)
		{
			_Server = server;
		}

		/// <summary>
		/// Sends one request with a fresh HttpClient and blocks on Result. HttpClient does not
		/// throw on error status codes, so tests can assert 404, 409 or 500 from the returned
		/// status, along with the raw body bytes.
		/// </summary>
		private (HttpStatusCode Status, byte[] Body) Raw(HttpMethod method, string path, byte[] body = null, string language = null)
		{
			using (var client = new HttpClient())
			using (var request = new HttpRequestMessage(method, new Uri(_Server.Server.Address, Path + path)))
			{
				// Any body is labelled application/zip, including the deliberately invalid "no
				// zip" bytes.
				if (body != null)
					request.Content = new ByteArrayContent(body) { Headers = { ContentType = new MediaTypeHeaderValue("application/zip") } };
				if (language != null)
					request.Headers.AcceptLanguage.ParseAdd(language);
				var response = client.SendAsync(request).Result;
				return (response.StatusCode, response.Content.ReadAsByteArrayAsync().Result);
			}
		}

		/// <summary>
		/// Parses the definition response as JSON. For an unknown uuid the service answers with a
		/// JSON null, which becomes a token of type Null rather than an error status.
		/// </summary>
		private JToken Definition(Guid uuid, string language = null) => JToken.Parse(Encoding.UTF8.GetString(Raw(HttpMethod.Get, "definitions/" + uuid, language: language).Body));

		/// <summary>
		/// Builds a new repository on each access, over a connection named "Tests". Tests use it to
		/// change stored packages without going through the REST interface.
		/// </summary>
		private AlarmRuleDefinitionRepository Repository => new AlarmRuleDefinitionRepository(_Server.Server.Connection.CreateConnection("Tests"));

		/// <summary>
		/// Builds a rule as JSON text. The configuration is pasted in as raw JSON, and the name and
		/// status are not escaped, so they must not contain quotes or backslashes. Rule(u,
		/// "Diameter", p) gives
		/// {"uuid":"u","name":"Diameter","partUuid":"p","ruleUuid":LimitUsage,"status":"Active","language":"de-DE","propertyConfiguration":{}}.
		/// </summary>
		private static string Rule(Guid uuid, string name, Guid part, string configuration = "{}", string status = "Active")
			=> $"{{\"uuid\":\"{uuid}\",\"name\":\"{name}\",\"partUuid\":\"{part}\",\"ruleUuid\":\"{LimitUsage}\",\"status\":\"{status}\",\"language\":\"de-DE\",\"propertyConfiguration\":{configuration}}}";

		/// <summary>
		/// Keeps only the status from the fixture's Send; a null user stands for a request without
		/// a user.
		/// </summary>
		private HttpStatusCode Send(string user, HttpMethod method, string path, string json = null) => _Server.Send(user, method, Path + path, json).Status;

		[Fact]
		public void InterfaceInformation()
		{
			// Single also fails the test unless exactly one version is listed.
			Assert.Equal("1.0.0", (string)_Server.Get(null, Path)["supportedVersions"].Single());
		}

		[Fact]
		public void BuiltInDefinitionsWithTheirSettingsAndIcons()
		{
			var builtIn = _Server.Get(null, Path + "definitions").Where(d => (string)d["type"] == "BuiltIn").Select(d => (string)d["name"]);
			// Sorting by name makes the check independent of listing order, while still requiring
			// exactly these six built-in names.
			Assert.Equal(new[] { "Example", "Limit usage", "Measured value status", "Measurement status", "Oscillation", "Trend" }, builtIn.OrderBy(n => n));

			var limitUsage = Definition(LimitUsage, "de-DE");
			Assert.Equal(new[] { "Limit usage", "Measured values" }, new[] { (string)limitUsage["name"], (string)limitUsage["category"] });
			var settings = limitUsage["propertyDefinitionCollection"]["entries"].ToDictionary(e => (string)e["id"]);
			// A default value comes as a pair: the value itself and the name of its type.
			Assert.Equal(100, (int)settings["PiWeb.Config.Measurement.MaxLimitUsage"]["defaultValue"]["value"]);
			Assert.Equal("Int32", (string)settings["PiWeb.Config.Measurement.MaxLimitUsage"]["defaultValue"]["type"]);
			Assert.Equal(new[] { "All", "MinMax", "Min", "Max" }, settings["PiWeb.Config.Measurement.Limit"]["options"].Select(o => (string)o["value"]));
			Assert.Equal("Settings", (string)limitUsage["propertyDefinitionCollection"]["categories"].Single(c => (string)c["id"] == "PiWeb.ConfigCategory.Specific")["name"]);

			var icon = Raw(HttpMethod.Get, $"definitions/{LimitUsage}/icon");
			// The icon must start with the PNG signature: byte 0x89 followed by "PNG".
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, icon.Body.Take(4));
			// An unknown definition gives a JSON null, while an unknown icon at the next line
			// gives 404.
			Assert.Equal(JTokenType.Null, Definition(Guid.NewGuid()).Type);
			Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, $"definitions/{Guid.NewGuid()}/icon").Status);
		}

		[Fact]
		public void UploadsReplacesDownloadsAndDeletesPackages()
		{
			// A package posted without a uuid is still accepted, and its definition appears under
			// the package's name and the Scripts category.
			Assert.Equal(HttpStatusCode.Created, Raw(HttpMethod.Post, "packages", ProcessingTests.Package("Anonymous")).Status);
			Assert.Contains(_Server.Get(null, Path + "definitions"), d => (string)d["name"] == "Anonymous rule" && (string)d["category"] == "Scripts");

			var uuid = Guid.NewGuid();
			Assert.Equal(HttpStatusCode.Created, Raw(HttpMethod.Post, "packages/" + uuid, ProcessingTests.Package("Upload")).Status);
			// A second upload to the same uuid conflicts, and so does an upload to a built-in
			// definition's uuid.
			Assert.Equal(HttpStatusCode.Conflict, Raw(HttpMethod.Post, "packages/" + uuid, ProcessingTests.Package("Upload")).Status);
			Assert.Equal(HttpStatusCode.Conflict, Raw(HttpMethod.Post, "packages/" + LimitUsage, ProcessingTests.Package("Upload")).Status);
			var invalid = Guid.NewGuid();
			// Bytes that are not a zip and a package built with an empty name both fail with 500.
			// The next line shows that neither of them was stored.
			Assert.Equal(HttpStatusCode.InternalServerError, Raw(HttpMethod.Post, "packages/" + invalid, Encoding.UTF8.GetBytes("no zip")).Status);
			Assert.Equal(HttpStatusCode.InternalServerError, Raw(HttpMethod.Post, "packages/" + invalid, ProcessingTests.Package("")).Status);
			Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, "packages/" + invalid).Status);
			// A failed replacement leaves the stored package in place, so the valid replacement
			// that follows can still succeed.
			Assert.Equal(HttpStatusCode.InternalServerError, Raw(HttpMethod.Put, "packages/" + uuid, ProcessingTests.Package("")).Status);

			var replacement = ProcessingTests.Package("Upload", "2.0.0");
			Assert.Equal(HttpStatusCode.OK, Raw(HttpMethod.Put, "packages/" + uuid, replacement).Status);
			var definition = Definition(uuid, "de-DE");
			// With de-DE requested, the name comes back in German while the description stays
			// English.
			Assert.Equal(new[] { "Upload-Regel", "A scripted rule", "Scripts", "Scripted" }, new[] { "name", "description", "category", "type" }.Select(k => (string)definition[k]));
			Assert.Equal("2.0.0", (string)definition["properties"].Single(p => (string)p["key"] == "PackageVersion")["value"]);
			// A download returns exactly the bytes of the last replacement.
			Assert.Equal(replacement, Raw(HttpMethod.Get, "packages/" + uuid).Body);

			// Downloading a built-in definition is a bad request, unlike an unknown uuid, which
			// gives 404.
			Assert.Equal(HttpStatusCode.BadRequest, Raw(HttpMethod.Get, "packages/" + LimitUsage).Status);
			Assert.Equal(HttpStatusCode.Conflict, Raw(HttpMethod.Put, "packages/" + LimitUsage, replacement).Status);
			Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Put, "packages/" + Guid.NewGuid(), replacement).Status);
			Assert.Equal(HttpStatusCode.Conflict, Raw(HttpMethod.Delete, "packages/" + LimitUsage).Status);
			Assert.Equal(HttpStatusCode.OK, Raw(HttpMethod.Delete, "packages/" + uuid).Status);
			// Deleting twice gives 404 the second time, and the package can no longer be
			// downloaded.
			Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Delete, "packages/" + uuid).Status);
			Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, "packages/" + uuid).Status);
		}

		[Fact]
		public void PackageThatCannotBeReadIsStoredAndListedWithoutTexts()
		{
			var uuid = Guid.NewGuid();
			// Writes unreadable bytes straight to the repository, past the checks that an upload
			// would apply.
			Repository.CreateAlarmRuleDefinitionBinary(new AlarmRuleDefinitionBinary(uuid, Encoding.UTF8.GetBytes("no zip")));

			var definition = _Server.Get(null, Path + "definitions").Single(d => (Guid)d["uuid"] == uuid);
			// The stored package is still listed as Scripted, only without its texts, and the
			// built-in definitions stay readable. The delete at the end removes the package again.
			Assert.Equal(JTokenType.Null, definition["name"].Type);
			Assert.Equal("Scripted", (string)definition["type"]);
			Assert.Equal("Limit usage", (string)Definition(LimitUsage)["name"]);
			Assert.Equal(HttpStatusCode.OK, Raw(HttpMethod.Delete, "packages/" + uuid).Status);
		}

		[Fact]
		public void MixedServiceLooksUpScriptedDefinitionsBeforeBuiltInOnes()
		{
			// Stores a scripted package under the built-in Trend uuid, so both kinds of definition
			// exist for one uuid.
			Repository.CreateAlarmRuleDefinitionBinary(new AlarmRuleDefinitionBinary(Trend, ProcessingTests.Package("Overlay")));

			Assert.Equal("Overlay rule", (string)Definition(Trend)["name"]);
			Assert.Equal("Scripted", (string)_Server.Get(null, Path + "definitions").Single(d => (Guid)d["uuid"] == Trend)["type"]);

			// Deleting the overlay succeeds, unlike deleting the bare built-in uuid earlier, and
			// afterwards Trend is served as BuiltIn again.
			Assert.Equal(HttpStatusCode.OK, Raw(HttpMethod.Delete, "packages/" + Trend).Status);
			Assert.Equal(new[] { "Trend", "BuiltIn" }, new[] { "name", "type" }.Select(k => (string)Definition(Trend)[k]));
		}

		[Fact]
		public void CacheSeesPackagesReplacedAndDeletedInTheDatabase()
		{
			var uuid = Guid.NewGuid();
			Assert.Equal(HttpStatusCode.Created, Raw(HttpMethod.Post, "packages/" + uuid, ProcessingTests.Package("Cached")).Status);
			Assert.Equal("Cached rule", (string)Definition(uuid)["name"]);

			// Changes the package in the database behind the service's back; the next read must
			// show the new name, not a cached one.
			Repository.UpdateAlarmRuleDefinitionBinary(new AlarmRuleDefinitionBinary(uuid, ProcessingTests.Package("Changed")));
			Assert.Equal("Changed rule", (string)Definition(uuid)["name"]);

			Repository.DeleteAlarmRuleDefinitionBinary(uuid);
			// After the deletion in the database, the definition reads as JSON null.
			Assert.Equal(JTokenType.Null, Definition(uuid).Type);
		}

		[Fact]
		public void CreatesReadsUpdatesAndDeletesTheUsersRules()
		{
			var (uuid, part) = (Guid.NewGuid(), Guid.NewGuid());
			Assert.Equal(HttpStatusCode.Created, Send("owner", HttpMethod.Post, "rules", Rule(uuid, "Diameter", part)));

			Assert.Equal(new[] { "Diameter" }, _Server.Get("owner", Path + "rules").Select(r => (string)r["name"]));
			// The partUuid query narrows the list to the given part's rules; an unknown part gives
			// an empty list.
			Assert.Equal(new[] { uuid }, _Server.Get("owner", Path + "rules?partUuid=" + part).Select(r => (Guid)r["uuid"]));
			Assert.Empty(_Server.Get("owner", Path + "rules?partUuid=" + Guid.NewGuid()));
			var rule = _Server.Get("owner", Path + "rules/" + uuid);
			// The stored rule records the sending user as its owner.
			Assert.Equal(new[] { "owner", "Active", "de-DE", LimitUsage.ToString() }, new[] { "owner", "status", "language", "ruleUuid" }.Select(k => (string)rule[k]));

			Assert.Equal(HttpStatusCode.OK, Send("owner", HttpMethod.Put, "rules/" + uuid, Rule(uuid, "Length", part, status: "Inactive")));
			Assert.Equal(new[] { "Length", "Inactive" }, new[] { "name", "status" }.Select(k => (string)_Server.Get("owner", Path + "rules/" + uuid)[k]));
			// Updating needs an existing rule under the path's uuid, even when the body names an
			// existing rule.
			Assert.Equal(HttpStatusCode.NotFound, Send("owner", HttpMethod.Put, "rules/" + Guid.NewGuid(), Rule(uuid, "Length", part)));

			Assert.Equal(HttpStatusCode.OK, Send("owner", HttpMethod.Delete, "rules/" + uuid));
			Assert.Equal(HttpStatusCode.NotFound, Send("owner", HttpMethod.Delete, "rules/" + uuid));
			Assert.Equal(HttpStatusCode.NotFound, Send("owner", HttpMethod.Get, "rules/" + uuid));
		}

		[Fact]
		public void RuleKeepsTheDefinitionsSettingsAndInvalidRulesAreRefused()
		{
			var uuid = Guid.NewGuid();
			// Three settings of different types; the filter setting's value is a list of
			// conditions.
			const string configuration = "{\"PiWeb.Config.Measurement.MaxLimitUsage\":{\"type\":\"Int32\",\"value\":80},\"PiWeb.Config.Measurement.Limit\":{\"type\":\"String\",\"value\":\"MinMax\"},"
				+ "\"PiWeb.Config.Filter.Characteristic\":{\"type\":\"AttributeFilterConditions\",\"value\":[{\"key\":2,\"operation\":\"Equal\",\"value\":\"D*\"}]}}";
			Assert.Equal(HttpStatusCode.Created, Send("configurer", HttpMethod.Post, "rules", Rule(uuid, "Configured", Guid.NewGuid(), configuration)));

			var settings = _Server.Get("configurer", Path + "rules/" + uuid)["propertyConfiguration"];
			var defined = Definition(LimitUsage)["propertyDefinitionCollection"]["entries"].Select(e => (string)e["id"]);
			// Every setting stored with the rule must be one of the definition's entries.
			Assert.Empty(((JObject)settings).Properties().Select(p => p.Name).Except(defined));
			Assert.Equal(80, (int)settings["PiWeb.Config.Measurement.MaxLimitUsage"]["value"]);
			Assert.Equal("MinMax", (string)settings["PiWeb.Config.Measurement.Limit"]["value"]);
			Assert.Equal("D*", (string)settings["PiWeb.Config.Filter.Characteristic"]["value"].Single()["value"]);

			// A blank name is expected to fail with 500 and an unknown status with 400. The Single
			// check on the next lines shows that neither rule was stored.
			Assert.Equal(HttpStatusCode.InternalServerError, Send("configurer", HttpMethod.Post, "rules", Rule(Guid.NewGuid(), " ", Guid.NewGuid())));
			Assert.Equal(HttpStatusCode.BadRequest, Send("configurer", HttpMethod.Post, "rules", Rule(Guid.NewGuid(), "Bad status", Guid.NewGuid(), status: "Sleeping")));
			Assert.Single(_Server.Get("configurer", Path + "rules"));
		}

		[Fact]
		public void OneUsersRulesAreHiddenFromAnother()
		{
			var (uuid, part) = (Guid.NewGuid(), Guid.NewGuid());
			Assert.Equal(HttpStatusCode.Created, Send("alice", HttpMethod.Post, "rules", Rule(uuid, "Private", part)));

			// Another user sees none of alice's rules, neither in the full list nor filtered by
			// part.
			Assert.Empty(_Server.Get("bob", Path + "rules"));
			Assert.Empty(_Server.Get("bob", Path + "rules?partUuid=" + part));
			Assert.Equal(HttpStatusCode.NotFound, Send("bob", HttpMethod.Get, "rules/" + uuid));
			Assert.Equal(HttpStatusCode.NotFound, Send("bob", HttpMethod.Put, "rules/" + uuid, Rule(uuid, "Taken", part)));
			Assert.Equal(HttpStatusCode.NotFound, Send("bob", HttpMethod.Delete, "rules/" + uuid));
			// Reusing alice's uuid still fails for bob, even though the rule is hidden from him.
			Assert.Equal(HttpStatusCode.InternalServerError, Send("bob", HttpMethod.Post, "rules", Rule(uuid, "Same uuid", part)));
			// A request without a user is refused with 401.
			Assert.Equal(HttpStatusCode.Unauthorized, Send(null, HttpMethod.Get, "rules"));
			// Alice's rule keeps its name after all of bob's attempts.
			Assert.Equal("Private", (string)_Server.Get("alice", Path + "rules").Single()["name"]);
		}
	}
}
