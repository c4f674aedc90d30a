/*
 * Checks the SOAP interface served by the same object as the REST data client. Configuration,
 * catalogues and the inspection plan go first, then measurements and values. Each is written
 * through an update call carrying insert, update or delete changes, and read back through the
 * matching search call.
 */
using System;
using System.Linq;
using DataService.Soap;
using QdbInterfaces;
using Xunit;
using Attribute = DataService.Soap.Attribute;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory
{
	/// <summary>The SOAP face of the data adapter.</summary>
	public class SoapDataServiceTests
	{
		/// <summary>
		/// Casting the REST client to the SOAP interface means both share one database.
		/// </summary>
		private static IDataService Soap() => (IDataService)TestData.Static().DataServiceRest;

		private static PathElement[] Path(string part, string characteristic = null) => characteristic == null
			? new[] { new PathElement(InspectionPlanEntity.Part, part) }
			: new[] { new PathElement(InspectionPlanEntity.Part, part), new PathElement(InspectionPlanEntity.Characteristic, characteristic) };

		/// <summary>
		/// The description is A plus the key, and a catalogue UUID makes the definition
		/// catalogue-backed.
		/// </summary>
		private static ConfigurationEntry Entry(Entity entity, ushort key, Guid? catalogue = null) =>
			new ConfigurationEntry { Entity = entity, Definition = new AttributeDefinition { Key = key, Description = "A" + key, Catalogue = catalogue } };

		private static CatalogEntry Entry(short key, string name) => new CatalogEntry { Key = key, Attributes = new[] { new Attribute(2000, name) } };

		[Fact]
		public void ConfigurationCataloguesAndInspectionPlanGoThroughSoap()
		{
			var soap = Soap();
			var catalogue = Guid.NewGuid();
			// Measurement attribute 8 names a catalogue that is only inserted further down.
			soap.ConfigurationUpdate(new ConfigurationUpdateChanges { Insert = new[] { Entry(Entity.Part, 1001), Entry(Entity.Catalog, 2000), Entry(Entity.Measurement, 8, catalogue) } });
			var configuration = soap.ConfigurationSearch();
			Assert.Equal(catalogue, configuration.MeasurementAttributes.Single().Catalogue);
			Assert.Equal(1001, configuration.PartAttributes.Single().Key);

			soap.CatalogueUpdate(new CatalogueChanges { Insert = new[] { new Catalog { Uuid = catalogue, Name = "Shifts", ValidAttributes = new ushort[] { 2000 }, CatalogEntries = new[] { Entry(1, "early") } } } });
			// The update lists only entry 2, yet the search returns keys 1 and 2, so entries are
			// merged while the name is replaced.
			soap.CatalogueUpdate(new CatalogueChanges { Update = new[] { new Catalog { Uuid = catalogue, Name = "Shift", ValidAttributes = new ushort[] { 2000 }, CatalogEntries = new[] { Entry(2, "late") } } } });
			var stored = soap.CatalogueSearch(new CatalogueSearchCriteria { CatalogueRestriction = new[] { catalogue } }).Single();
			Assert.Equal("Shift", stored.Name);
			Assert.Equal(new short[] { 1, 2 }, stored.CatalogEntries.Select(e => e.Key));

			var part = new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = Path("p"), Attributes = new[] { new Attribute(1001, "gear") } };
			var characteristic = new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = Path("p", "c") };
			soap.InspectionPlanUpdate(new InspectionPlanChanges { Insert = new InspectionPlanBase[] { part, characteristic } });
			// Renaming the part to q moves its characteristic along, to q/c.
			part.Path = Path("q");
			soap.InspectionPlanUpdate(new InspectionPlanChanges { Update = new InspectionPlanBase[] { part } });
			var plan = soap.InspectionPlanSearch(new InspectionPlanSearchCriteria()).ToArray();
			Assert.Equal(new[] { "q", "q/c" }, plan.Select(i => string.Join("/", i.Path.Select(e => e.Value))));
			Assert.IsType<InspectionPlanCharacteristic>(plan[1]);
			Assert.Equal("gear", plan[0].Attributes.Single().Value);

			soap.InspectionPlanUpdate(new InspectionPlanChanges { Delete = new[] { characteristic.Uuid } });
			Assert.Single(soap.InspectionPlanSearch(new InspectionPlanSearchCriteria { RestrictToEntity = RestrictToEntity.Parts }));
			// After the delete, one part and no characteristics remain.
			Assert.Equal((1, 0), (soap.ServiceInformation().PartCount, soap.ServiceInformation().CharacteristicCount));
		}

		[Fact]
		public void MeasurementsAndValuesGoThroughSoap()
		{
			var soap = Soap();
			var part = new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = Path("p") };
			var characteristic = new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = Path("p", "c") };
			soap.InspectionPlanUpdate(new InspectionPlanChanges { Insert = new InspectionPlanBase[] { part, characteristic } });
			var measured = new DataMeasurement
			{
				Uuid = Guid.NewGuid(), PartUuid = part.Uuid, Attributes = new[] { new Attribute(8, "1") },
				Characteristics = new[] { new DataCharacteristic { Uuid = characteristic.Uuid, Value = new[] { new Attribute(1, "0.5") } } }
			};
			soap.DataUpdate(new DataChanges { Insert = new[] { measured } });
			// Two simple measurements with attribute 8 set to 2 join the one inserted with a value
			// above.
			soap.MeasurementUpdate(new MeasurementChanges { Insert = Enumerable.Range(0, 2).Select(_ => new SimpleMeasurement { PartUuid = part.Uuid, Attributes = new[] { new Attribute(8, "2") } }).ToArray() });

			var condition = new[] { new AttributeCondition { Attribute = 8, Operation = Operation.Equal, Value = "2" } };
			Assert.Equal(2, soap.MeasurementSearch(new MeasurementSearchCriteria { PartPath = Path("p"), Conditions = condition }).Count(m => m.Attributes.Single().Value == "2"));
			var order = new[] { new Order { Attribute = 8, Direction = OrderDirection.Descending } };
			// The two 2s collapse into one, and descending order puts 2 before 1.
			Assert.Equal(new[] { "2", "1" }, soap.DistinctMeasurementAttributValueSearch(new DistinctMeasurementAttributeValueSearchCriteria { Attribute = 8, Order = order }));

			measured.Characteristics[0].Value = new[] { new Attribute(1, "0.7") };
			soap.DataUpdate(new DataChanges { Update = new[] { measured } });
			var value = soap.DataSearch(new DataSearchCriteria { MeasurementUuids = new[] { measured.Uuid } }).Single().Characteristics.Single();
			// The read returns the updated 0.7, and the characteristic's path ends in c.
			Assert.Equal(("c", "0.7"), (value.Path.Last().Value, value.Value.Single().Value));

			// Deleting by part reports 3: the measurement with values plus the two simple ones.
			Assert.Equal(3u, soap.DataDelete(new DataDeleteCriteria { PartUuids = new[] { part.Uuid } }));
			Assert.Empty(soap.MeasurementSearch(new MeasurementSearchCriteria()));
		}
	}
}
