/*
 * Drives the in-memory quality database through its REST data client: each test opens a
 * file-backed database with TestData.Open or a connection-backed one with TestData.Static, writes
 * through the client and reads the result back. Later steps within a test depend on the state that
 * earlier steps left behind. File databases are kept per path, so two opens of one path share
 * their data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;
using static Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory.TestData;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory
{
	/// <summary>The jobs of the in-memory quality databases, through their public clients.</summary>
	public class QualityDatabaseJobTests
	{
		[Fact]
		public async Task FileDatabasesHandOutTheFourClientsAndKeepOneDatabasePerPath()
		{
			var path = TempFile(".dfs");
			using var first = Open(path);
			await first.DataServiceRest.CreateParts(new[] { Part(PartPath("shared")) });

			// Opening the same path again returns the part created through first, so data belongs
			// to the path rather than to the instance.
			using var second = Open(path);
			using var other = Open(TempFile(".dfm"));
			// This .mdf path is never written to disk, yet opening it succeeds with an empty
			// database, whereas a missing .dfm path throws in the theory below.
			using var server = Open(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdf"));
			Assert.Equal(new[] { "/shared/" }, Paths(await second.DataServiceRest.GetParts()));
			Assert.Empty(await other.DataServiceRest.GetParts());
			Assert.Empty(await server.DataServiceRest.GetParts());
		}

		/// <summary>
		/// The .txt case expects ArgumentException even though that file need not exist, so the
		/// extension is refused before the file is looked for; a file URI with a host is refused
		/// like a non-file scheme.
		/// </summary>
		[Theory]
		[InlineData("http://localhost/db.dfs", typeof(ArgumentException))]
		[InlineData("file://server/share/db.dfs", typeof(ArgumentException))]
		[InlineData("file:///no/such/database.dfm", typeof(FileNotFoundException))]
		[InlineData("file:///tmp/database.txt", typeof(ArgumentException))]
		public void RefusesWhatTheCodeRefuses(string uri, Type exception)
		{
			Assert.Throws(exception, () => new InMemoryQualityDatabase().Initialize(new Uri(uri), null, QdbConnectionMigrationPolicy.NoMigration));
		}

		[Fact]
		public async Task StaticDatabaseServesAnOpenConnection()
		{
			using var database = Static();
			var client = database.DataServiceRest;
			var information = await client.GetServiceInformation();
			Assert.Equal(0, information.PartCount);
		}

		[Fact]
		public async Task AttributeDefinitionsAreCreatedUpdatedAndDeleted()
		{
			var client = Static().DataServiceRest;
			await client.CreateAttributeDefinitions(Entity.Part, new AbstractAttributeDefinition[] { new AttributeDefinition(1001, "Name", AttributeType.AlphaNumeric, 20) });
			await client.CreateAttributeDefinitions(Entity.Measurement, new AbstractAttributeDefinition[] { new AttributeDefinition(4, "Time", AttributeType.DateTime, 0), new AttributeDefinition(8, "Count", AttributeType.Integer, 0) });
			// Key 8 already belongs to a measurement attribute, so creating it for values throws:
			// keys are unique across entities, not per entity.
			await Assert.ThrowsAsync<InvalidOperationException>(() => client.CreateAttributeDefinitions(Entity.Value, new AbstractAttributeDefinition[] { new AttributeDefinition(8, "Taken", AttributeType.Float, 0) }));
			// Updating key 8 replaces its name and type in place, and the read below still finds
			// it second, after Time.
			await client.UpdateAttributeDefinitions(Entity.Measurement, new AbstractAttributeDefinition[] { new AttributeDefinition(8, "Ratio", AttributeType.Float, 0) });
			var part = Part(PartPath("p"), (1001, "name"));
			await client.CreateParts(new[] { part });

			// Deleting definition 1001 also drops the value the part was created with, as the read
			// of the part below shows.
			await client.DeleteAttributeDefinitions(Entity.Part, new ushort[] { 1001 });
			var configuration = await client.GetConfiguration();
			Assert.Empty(configuration.PartAttributes);
			Assert.Equal(new[] { "Time", "Ratio" }, configuration.MeasurementAttributes.Select(d => d.Description));
			Assert.Equal(AttributeType.Float, ((AttributeDefinition)configuration.MeasurementAttributes[1]).Type);
			Assert.Empty((await client.GetPartByUuid(part.Uuid)).Attributes);

			await client.DeleteAllAttributeDefinitions();
			Assert.Empty((await client.GetConfiguration()).AllAttributes);
		}

		[Fact]
		public async Task CatalogsAndTheirEntriesAreCreatedReadUpdatedAndDeleted()
		{
			var client = Static().DataServiceRest;
			CatalogEntry Entry(short key, string value) => new CatalogEntry { Key = key, Attributes = Attributes((2001, value)) };
			var machines = new Catalog { Uuid = Guid.NewGuid(), Name = "Machines", ValidAttributes = new ushort[] { 2001 }, CatalogEntries = new[] { Entry(1, "M1"), Entry(2, "M2") } };
			var shifts = new Catalog { Uuid = Guid.NewGuid(), Name = "Shifts", ValidAttributes = new ushort[] { 2001 } };
			await client.CreateCatalogs(new[] { machines, shifts });
			Assert.Equal(new[] { "Machines", "Shifts" }, (await client.GetAllCatalogs()).Select(c => c.Name));

			machines.Name = "Lathes";
			machines.CatalogEntries[0].Attributes = Attributes((2001, "L1"));
			// machines still holds entries 1 and 2, so this writes the new name and the changed
			// text of entry 1.
			await client.UpdateCatalogs(new[] { machines });
			await client.CreateCatalogEntries(machines.Uuid, new[] { Entry(3, "M3") });
			await client.DeleteCatalogEntries(machines.Uuid, new short[] { 2 });
			var lathes = await client.GetCatalog(machines.Uuid);
			Assert.Equal("Lathes", lathes.Name);
			// Entry 3 was added and entry 2 deleted after the update, which leaves keys 1 and 3,
			// with entry 1 holding L1.
			Assert.Equal(new[] { "1:L1", "3:M3" }, lathes.CatalogEntries.Select(e => e.Key + ":" + Value(e.Attributes, 2001)));

			// Without keys, every entry is removed, but the catalog itself stays readable.
			await client.DeleteCatalogEntries(machines.Uuid);
			Assert.Empty((await client.GetCatalog(machines.Uuid)).CatalogEntries);
			await client.DeleteCatalogs(new[] { shifts.Uuid });
			// A deleted catalog reads back as null rather than throwing.
			Assert.Null(await client.GetCatalog(shifts.Uuid));
			await client.DeleteCatalogs();
			Assert.Empty(await client.GetAllCatalogs());
		}

		[Fact]
		public async Task InspectionPlanIsSearchedByPathUuidAndDepthAndChanged()
		{
			var client = Static().DataServiceRest;
			var a = Part(PartPath("a"), (1001, "A"));
			var b = Part(PartPath("a", "b"));
			var c1 = Characteristic(a, "c1", (2001, "x"), (2002, "y"));
			var c2 = Characteristic(b, "c2");
			await client.CreateParts(new[] { a, b });
			await client.CreateCharacteristics(new[] { c1, c2 });
			// The batch fails on the duplicate /a/, and the next read shows that /new/ was not
			// kept either, so a failing batch leaves nothing behind.
			await Assert.ThrowsAsync<InvalidOperationException>(() => client.CreateParts(new[] { Part(PartPath("new")), Part(PartPath("a")) }));

			// Without a path, only the top level is listed, so /a/b/ is absent.
			Assert.Equal(new[] { "/a/" }, Paths(await client.GetParts()));
			// Depth 1 from /a/ yields /a/ itself and its direct child.
			Assert.Equal(new[] { "/a/", "/a/b/" }, Paths(await client.GetParts(a.Path, depth: 1)));
			// Only characteristics directly under /a/ appear; c2 lies one level further down.
			Assert.Equal(new[] { "/a/c1/" }, Paths(await client.GetCharacteristics(a.Path, 1)));
			Assert.Equal(new[] { "/a/b/c2/" }, Paths(await client.GetCharacteristics(b.Path)));
			Assert.Equal(new[] { "/a/b/" }, Paths(await client.GetParts(partUuids: new[] { b.Uuid })));
			// The selector decides which attributes come back: none here, only 2002 of c1's two,
			// and nothing for key 9, which c1 lacks.
			Assert.Empty((await client.GetPartByUuid(a.Uuid, new AttributeSelector(AllAttributeSelection.False))).Attributes);
			Assert.Equal(new ushort[] { 2002 }, (await client.GetCharacteristicByUuid(c1.Uuid, new AttributeSelector(2002))).Attributes.Select(x => x.Key));
			Assert.Empty((await client.GetCharacteristicsByUuids(new[] { c1.Uuid }, new AttributeSelector(9))).Single().Attributes);

			a.Attributes = Attributes((1001, "A2"));
			// The true argument keeps the old version: the history holds A, the current part holds
			// A2, and versions 0 and 1 are listed for a.
			await client.UpdateParts(new[] { a }, true);
			var versioned = await client.GetPartByUuid(a.Uuid, withHistory: true);
			Assert.Equal(new[] { "A2", "A" }, new[] { versioned, versioned.History.Single() }.Select(v => Value(v.Attributes, 1001)));
			Assert.Equal(new[] { 0, 1 }, (await client.GetVersioningInformation(a.Path)).Where(v => v.Uuid == a.Uuid).Select(v => v.Version));

			b.Path = PartPath("a", "b2");
			// Renaming b to /a/b2/ carries c2 along, and c1 is then moved under b2, so both appear
			// below the new path.
			await client.UpdateParts(new[] { b });
			c1.Path = new PathInformation(b.Path, new PathElement(InspectionPlanEntity.Characteristic, "c1"));
			await client.UpdateCharacteristics(new[] { c1 });
			Assert.Equal(new[] { "/a/b2/c1/", "/a/b2/c2/" }, Paths(await client.GetCharacteristics(b.Path)));

			// ClearPart removes b's characteristics but keeps b, which DeleteParts then removes by
			// path.
			await client.ClearPart(b.Uuid);
			Assert.Empty(await client.GetCharacteristics(b.Path));
			await client.DeleteParts(b.Path);
			Assert.Equal(new[] { "/a/" }, Paths(await client.GetParts(a.Path)));
			await client.DeleteParts(new[] { a.Uuid });
			Assert.Empty(await client.GetParts());
		}

		[Fact]
		public async Task MeasurementsAndValuesAreSearchedWithFiltersAndChanged()
		{
			var client = Static().DataServiceRest;
			var p = Part(PartPath("p"));
			var s = Part(PartPath("p", "s"));
			var c = Characteristic(p, "c");
			await client.CreateParts(new[] { p, s });
			await client.CreateCharacteristics(new[] { c });
			// m2's time at +01:00 is 09:00 UTC, one hour after m1; the expected lists put m2
			// before m1, and m3 (12:00 UTC) before m2.
			var m1 = Measurement(p, (4, "2024-01-01T08:00:00Z"), (8, "5"));
			var m2 = Measurement(p, (4, "2024-01-01T10:00:00+01:00"), (8, "10"));
			var m3 = Measurement(s, (4, "2024-01-01T12:00:00Z"), (8, "7"));
			await client.CreateMeasurements(new[] { m1, m2, m3 });

			// Attribute 8 holds 5, 10 and 7 for m1, m2 and m3, so greater than 6 keeps m2 and m3.
			var greaterThanSix = new GenericSearchAttributeCondition { Attribute = 8, Operation = Operation.GreaterThan, Value = "6" };
			Assert.Equal(new[] { m2.Uuid, m1.Uuid }, Uuids(await client.GetMeasurements(p.Path)));
			// Deep takes in the child part s, which is how m3 enters.
			Assert.Equal(new[] { m3.Uuid, m2.Uuid }, Uuids(await client.GetMeasurements(p.Path, new MeasurementFilterAttributes { Deep = true, SearchCondition = greaterThanSix })));
			Assert.Equal(new[] { m3.Uuid }, Uuids(await client.GetMeasurements(p.Path, new MeasurementFilterAttributes { Deep = true, LimitResult = 1 })));
			Assert.Equal(new[] { m3.Uuid }, Uuids(await client.GetMeasurements(filter: new MeasurementFilterAttributes { PartUuids = new[] { s.Uuid } })));
			// Ascending on attribute 8 puts 5 before 10.
			Assert.Equal(new[] { m1.Uuid, m2.Uuid }, Uuids(await client.GetMeasurements(p.Path, new MeasurementFilterAttributes { OrderBy = new[] { new Order(8, OrderDirection.Asc, Entity.Measurement) } })));
			// Every measurement was modified just now, so an upper bound one day back excludes
			// them all.
			Assert.Empty(await client.GetMeasurements(p.Path, new MeasurementFilterAttributes { ToModificationDate = DateTime.UtcNow.AddDays(-1) }));
			// Without requested attributes, measurements come back with none.
			Assert.Empty((await client.GetMeasurements(p.Path)).SelectMany(m => m.Attributes));
			// The values follow the measurement order m3, m2, m1, not a sort of the strings or the
			// numbers.
			Assert.Equal(new[] { "7", "10", "5" }, await client.GetDistinctMeasurementAttributeValues(8, p.Path, new DistinctMeasurementFilterAttributes { Deep = true }));

			m1.Attributes = Attributes((8, "6"));
			await client.UpdateMeasurements(new[] { m1 });
			var one = new MeasurementFilterAttributes { MeasurementUuids = new[] { m1.Uuid }, RequestedMeasurementAttributes = All };
			Assert.Equal("6", Value((await client.GetMeasurements(filter: one)).Single().Attributes, 8));

			var values = Values(p, c, "1.5");
			await client.CreateMeasurementValues(new[] { values });
			values.Characteristics[0].Value.Attributes = Attributes((1, "2.5"));
			await client.UpdateMeasurementValues(new[] { values });
			var read = (await client.GetMeasurementValues(p.Path, new MeasurementValueFilterAttributes { MeasurementUuids = new[] { values.Uuid }, RequestedValueAttributes = All })).Single();
			Assert.Equal("2.5", Value(read.Characteristics.Single(v => v.Uuid == c.Uuid).Value.Attributes, 1));
			// c belongs to p, so a value for it on a measurement of s is refused.
			await Assert.ThrowsAsync<InvalidOperationException>(() => client.CreateMeasurementValues(new[] { Values(s, c, "1") }));

			// These three deletes remove m1 by UUID, m3 through its part s, and m2 by 8 equal to
			// 10, leaving only the measurement made by Values.
			await client.DeleteMeasurementsByUuid(new[] { m1.Uuid });
			await client.DeleteMeasurementsByPartUuids(new[] { s.Uuid });
			await client.DeleteMeasurementsByPartPath(p.Path, new GenericSearchAttributeCondition { Attribute = 8, Operation = Operation.Equal, Value = "10" });
			Assert.Equal(new[] { values.Uuid }, Uuids(await client.GetMeasurements(p.Path, new MeasurementFilterAttributes { Deep = true })));
			await client.DeleteMeasurementsByPartPath();
			Assert.Empty(await client.GetMeasurements(filter: new MeasurementFilterAttributes { Deep = true }));
		}
	}
}
