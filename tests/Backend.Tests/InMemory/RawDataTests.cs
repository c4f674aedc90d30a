using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Common;
using RawDataService.Rest;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter;
using static Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions.FilterOperation;
using static Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory.TestData;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory
{
	/// <summary>Raw data through the public raw data client, and the settings read through it.</summary>
	public class RawDataTests
	{
		private static readonly byte[] SmallPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		private static RawDataTargetEntity Target(RawDataEntity entity, object uuid) => new RawDataTargetEntity(entity, uuid.ToString());

		private static RawDataInformation Info(RawDataTargetEntity target, string fileName, string mimeType = "text/plain", int key = -1) =>
			new RawDataInformation { Target = target, Key = key, FileName = fileName, MimeType = mimeType };

		private static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

		private static string[] Names(RawDataInformation[] informations) => informations.Select(i => i.FileName).ToArray();

		[Fact]
		public async Task RawDataIsCreatedListedReadUpdatedAndDeleted()
		{
			using var database = Open(TempFile(".dfs"));
			var client = database.RawDataServiceRest;
			var part = Target(RawDataEntity.Part, Guid.NewGuid());
			var value = Target(RawDataEntity.Value, $"{Guid.NewGuid()}|{Guid.NewGuid()}");
			await client.CreateRawData(Info(part, "notes.txt"), Text("first"));
			await client.CreateRawData(Info(part, "image.png", "image/png"), SmallPng);
			await client.CreateRawData(Info(value, "value.txt"), Text("of a value"));

			var listed = await client.ListRawData(new[] { part });
			Assert.Equal(new[] { (1, "notes.txt", "text/plain", 5), (2, "image.png", "image/png", SmallPng.Length) }, listed.Select(i => (i.Key, i.FileName, i.MimeType, i.Size)));
			Assert.Equal(new Guid(MD5.Create().ComputeHash(Text("first"))), listed[0].MD5);
			Assert.Equal("first", Encoding.UTF8.GetString(await client.GetRawData(part, 1)));
			Assert.Equal(SmallPng, await client.GetRawDataThumbnail(part, 2));
			Assert.Null(await client.GetRawDataThumbnail(part, 1));
			var bulk = await client.GetRawDataBulk(new RawDataBulkQuery { Selectors = new[] { new RawDataSelector { Target = value, Key = 1 }, new RawDataSelector { Target = part, Key = 3 } } });
			Assert.Equal(("value.txt", "of a value"), (Assert.Single(bulk).FileName, Encoding.UTF8.GetString(bulk[0].Data)));

			await client.UpdateRawData(Info(part, "notes.md", "text/markdown", 1), Text("second"));
			var updated = (await client.ListRawData(RawDataEntity.Part, new[] { part.Uuid }))[0];
			Assert.Equal((1, "notes.md", "text/markdown", 6, listed[0].Created), (updated.Key, updated.FileName, updated.MimeType, updated.Size, updated.Created));
			Assert.True(updated.LastModified >= listed[0].LastModified);
			Assert.Equal("second", Encoding.UTF8.GetString((await client.GetRawDataBulk(new[] { updated }))[0].Data));

			await client.DeleteRawData(part, 2);
			Assert.Equal(new[] { "notes.md" }, Names(await client.ListRawData(new[] { part })));
			await client.DeleteRawData(part);
			Assert.Equal(new[] { "value.txt" }, Names(await client.ListRawData(new[] { part, value })));

			var information = Static().RawDataServiceRest;
			Assert.Equal("1.0", (await information.GetServiceInformation()).Version);
			Assert.Equal(new[] { new Version(1, 0) }, (await information.GetInterfaceInformation()).SupportedVersions);
			Assert.Equal(new[] { new Version(1, 0) }, (await information.GetFeatureMatrix()).InterfaceVersionRange.SupportedVersions);
		}

		[Fact]
		public async Task SettingsGiveTheStoredToleranceLimitsConfigurationAndTheDefaultsElse()
		{
			var client = Static().RawDataServiceRest;
			var settings = new RawDataSettingsService(client);
			var defaults = settings.GetToleranceLimitsConfiguration();
			Assert.Equal((WellKnownToleranceLimits.MinMax, WellKnownToleranceLimits.All), (defaults.RedRangeLimit, defaults.YellowRangeLimit));
			Assert.Equal(new ushort[] { 2110, 8012 }, defaults[WellKnownToleranceLimits.All].LowerLimitKeys);
			Assert.Equal(new ushort[] { 2111 }, defaults[WellKnownToleranceLimits.MinMax].UpperLimitKeys);
			Assert.Empty(defaults[WellKnownToleranceLimits.Min].UpperLimitKeys);

			var target = RawDataSettingsService.SettingsTarget;
			await client.CreateRawData(Info(target, "Other.json", "application/json"), Text("{\"RedRangeLimit\":\"Max\"}"));
			await client.CreateRawData(Info(target, RawDataSettingsService.ToleranceLimitsConfigurationFileName, "application/json"),
				Text("{\"YellowRangeLimit\":\"MinMax\",\"Min\":{\"UpperLimitKeys\":[2113]}}"));
			var stored = settings.GetToleranceLimitsConfiguration();
			Assert.Equal((WellKnownToleranceLimits.MinMax, WellKnownToleranceLimits.MinMax), (stored.RedRangeLimit, stored.YellowRangeLimit));
			Assert.Equal(new ushort[] { 2110, 2113 }, stored[WellKnownToleranceLimits.Min].LowerLimitKeys.Concat(stored[WellKnownToleranceLimits.Min].UpperLimitKeys));
			Assert.Equal(new ushort[] { 2111 }, stored[WellKnownToleranceLimits.Max].UpperLimitKeys);
		}

		[Fact]
		public async Task TheServersChainReadsTheSettingsOfItsConnectionForTheUser()
		{
			var connection = new QdbConnection().CreateConnection("server");
			var settings = new RawDataSettingsService(new RawDataServiceAdapter(ServiceConnectionFactory.CreateAuthenticatedServiceConnectionFactory(connection, "owner")));
			await new StaticQualityDatabase(connection).RawDataServiceRest.CreateRawData(Info(RawDataSettingsService.SettingsTarget, "TOLERANCELIMITSCONFIGURATION.JSON"), Text("{\"RedRangeLimit\":\"Min\"}"));
			Assert.Equal(WellKnownToleranceLimits.Min, settings.GetToleranceLimitsConfiguration().RedRangeLimit);
		}

		[Fact]
		public async Task ListingFollowsTheTargetsAndTheFilter()
		{
			var client = Static().RawDataServiceRest;
			var (first, second, measurement, characteristic) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
			var firstPart = Target(RawDataEntity.Part, first);
			foreach (var (target, name, mimeType, data) in new[]
			         {
				         (firstPart, "a.txt", "text/plain", "aa"), (firstPart, "B.csv", "text/csv", "bbbb"), (Target(RawDataEntity.Part, second), "c's.txt", "text/plain", "c"),
				         (Target(RawDataEntity.Characteristic, first), "d.txt", "text/plain", "d"), (Target(RawDataEntity.Value, $"{measurement}|{characteristic}"), "e.txt", "text/plain", "e")
			         })
				await client.CreateRawData(Info(target, name, mimeType), Text(data));

			var targets = new[] { Target(RawDataEntity.Part, second), Target(RawDataEntity.Part, first.ToString().ToUpperInvariant()), Target(RawDataEntity.Part, Guid.NewGuid()), firstPart };
			Assert.Equal(new[] { "c's.txt", "a.txt", "B.csv" }, Names(await client.ListRawData(targets)));
			Assert.Equal(new[] { "d.txt" }, Names(await client.ListRawData(RawDataEntity.Characteristic, null)));
			Assert.Equal(new[] { "c's.txt" }, Names(await client.ListRawData(RawDataEntity.Part, new[] { second.ToString() })));
			Assert.Equal(new[] { "e.txt" }, Names(await client.Fetch(new RawDataValueQuery { MeasurementUuids = new[] { measurement }, CharacteristicUuids = new[] { characteristic } })));

			var filter = LogicalCondition.Or(
				LogicalCondition.And(new FieldCondition(RawDataField.FileName, GreaterThanOrEqual, "b"), new NotCondition(new FieldCondition(RawDataField.MimeType, Equal, "TEXT/PLAIN"))),
				new FieldCondition(RawDataField.Size, LessThan, 2));
			Assert.Equal(new[] { "c's.txt", "B.csv" }, Names(await client.Fetch(new RawDataQuery { Entities = targets }, filter)));
			Assert.Equal(new[] { "c's.txt" }, Names(await client.ListRawData(RawDataEntity.Part, null, new FieldCondition(RawDataField.FileName, Equal, "C'S.TXT"))));
			var keyAndDate = LogicalCondition.And(new FieldCondition(RawDataField.Key, GreaterThan, 1), new FieldCondition(RawDataField.Created, LessThanOrEqual, DateTime.Now));
			Assert.Equal(new[] { "B.csv" }, Names(await client.ListRawData(RawDataEntity.Part, new[] { first.ToString() }, keyAndDate)));
			Assert.Empty(await client.ListRawData(RawDataEntity.Part, null, new FieldCondition(RawDataField.LastModified, GreaterThan, DateTime.UtcNow.AddMinutes(1))));
		}

		[Fact]
		public async Task UpdateOfAnUnknownKeyFailsAndDeleteOfOneChangesNothing()
		{
			var client = Static().RawDataServiceRest;
			var part = Target(RawDataEntity.Part, Guid.NewGuid());
			await client.CreateRawData(Info(part, "kept.txt"), Text("kept"));

			await Assert.ThrowsAsync<InvalidOperationException>(() => client.UpdateRawData(Info(part, "new.txt", key: 2), Text("new")));
			await client.DeleteRawData(part, 2);
			await client.DeleteRawData(Target(RawDataEntity.Part, Guid.NewGuid()));
			var kept = Assert.Single(await client.ListRawData(new[] { part }));
			Assert.Equal((1, "kept.txt", "kept"), (kept.Key, kept.FileName, Encoding.UTF8.GetString(await client.GetRawData(part, 1))));
		}
	}
}
