using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Common.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using static Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory.TestData;
using Svc = Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Dom = Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory
{
	/// <summary>The rules the data service adapter rests on: its mappings, the searches by path and uuid, the filters, deletes by criteria.</summary>
	public class DataBackendRuleTests
	{
		private static void AssertSame<T>(T expected, T actual) => Assert.Equal(JsonConvert.SerializeObject(expected), JsonConvert.SerializeObject(actual));

		private static Svc.DataService NewBackend(IQdbDataContextConnection connection) => new Svc.DataService(connection, null, null, null, null, null);

		[Fact]
		public void RestDataSurvivesTheWayToTheBackendAndBack()
		{
			var configuration = new Configuration
			{
				PartAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition(1001, "Name", AttributeType.AlphaNumeric, 30) { QueryEfficient = true } },
				CharacteristicAttributes = new AbstractAttributeDefinition[] { new CatalogAttributeDefinition { Key = 2001, Description = "Kind", Catalog = Guid.NewGuid() } },
				ValueAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition(1, "Value", AttributeType.Float, 0) }
			};
			var catalog = new Catalog { Uuid = Guid.NewGuid(), Name = "Kinds", ValidAttributes = new ushort[] { 3 }, CatalogEntries = new[] { new CatalogEntry { Key = 7, Attributes = Attributes((3, "seven")) } } };
			var part = Part(PartPath("p", "q"), (1001, "q"));
			part.Comment = "changed";
			part.Version = 2;
			part.Timestamp = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			part.History = new InspectionPlanBase[] { Part(part.Path), Characteristic(part, "old") };
			var characteristic = Characteristic(part, "c", (2001, "7"));
			var values = Values(part, characteristic, "1.5");
			values.PartPath = part.Path;
			values.Attributes = Attributes((4, "2024-01-01T00:00:00Z"));
			values.Characteristics[0].Path = characteristic.Path;

			AssertSame(configuration, configuration.FromRest().ToRest());
			AssertSame(new List<Catalog> { catalog }, new List<Catalog> { catalog }.FromRest().Select(c => c.ToRest()).ToList());
			AssertSame(part, part.FromRest().ToRest());
			AssertSame(characteristic, InspectionPlanBaseMappingExtensions.ToRest(InspectionPlanBaseMappingExtensions.FromRest(characteristic)));
			AssertSame(new[] { values }, new[] { values }.FromRest().ToRest());
			AssertSame(new SimpleMeasurement { Uuid = values.Uuid, PartPath = part.Path, Attributes = values.Attributes }, new SimpleMeasurement { Uuid = values.Uuid, PartPath = part.Path, Attributes = values.Attributes }.FromRest().ToRest());
			AssertSame(new[] { part.Path, null }, new[] { part.Path, null }.FromRest().Select(p => p.ToRest()).ToArray());
			Assert.Equal(Dom.Entity.Value, Entity.Value.FromRest());
		}

		[Fact]
		public void InspectionPlanSearchesByPathDepthAndUuid()
		{
			var backend = NewBackend(new QdbConnection().CreateConnection("test"));
			var a = Part(PartPath("a"), (1, "x")).FromRest();
			var b = Part(PartPath("a", "b")).FromRest();
			var c = Characteristic(Part(PartPath("a", "b")), "c", (1, "y")).FromRest();
			var other = Part(PartPath("z")).FromRest();
			backend.InspectionPlanUpdate(new Svc.InspectionPlan.InspectionPlanChanges { Insert = new Dom.InspectionPlan.InspectionPlanBase[] { a, b, c, other } });

			string[] Search(Dom.Paths.PathInformation start, ushort depth = ushort.MaxValue, Svc.InspectionPlan.RestrictToEntityType? restriction = null, params Guid[] uuids) =>
				backend.StreamedInspectionPlanSearch(new Svc.InspectionPlan.InspectionPlanSearchCriteria
				{
					StartPath = start, Depth = depth, UuidRestriction = uuids, RestrictToEntity = restriction ?? default, RestrictToEntitySpecified = restriction != null
				}).Select(e => e.Path.DisplayName).ToArray();

			Assert.Equal(new[] { "/a", "/a/b", "/a/b/c", "/z" }, Search(null));
			Assert.Equal(new[] { "/a" }, Search(a.Path, 0));
			Assert.Equal(new[] { "/a/b/c" }, Search(a.Path, 1, null, c.Uuid, other.Uuid));
			Assert.Equal(new[] { "/a", "/a/b" }, Search(b.Path, 0, Svc.InspectionPlan.RestrictToEntityType.PartAndParentParts));
			Assert.Equal(new[] { "/a/b", "/a/b/c" }, Search(a.Path, restriction: Svc.InspectionPlan.RestrictToEntityType.Subparts));
			Assert.Empty(Search(Dom.Paths.PathInformation.Root.Append(new Dom.Paths.PathElement(Dom.InspectionPlan.InspectionPlanEntity.Part, "A"))));

			var condition = new Svc.InspectionPlan.InspectionPlanSearchCondition(new Svc.InspectionPlan.InspectionPlanSearchAnd
			{
				Conditions = new Svc.InspectionPlan.InspectionPlanSearchBaseCondition[] { new Svc.InspectionPlan.InspectionPlanSearchAttributeCondition { Attribute = 1, Operation = Svc.Operation.Equal, Value = "Z" } }
			}, Dom.InspectionPlan.InspectionPlanEntity.Characteristic);
			Assert.Equal(new[] { "/a", "/a/b", "/z" }, backend.StreamedInspectionPlanSearch(new Svc.InspectionPlan.InspectionPlanSearchCriteria { SearchCondition = condition }).Select(e => e.Path.DisplayName));
		}

		[Fact]
		public async Task FiltersCompareByTheConfiguredTypeOrByTheValues()
		{
			var client = Static().DataServiceRest;
			await client.CreateAttributeDefinitions(Entity.Measurement, new AbstractAttributeDefinition[] { new AttributeDefinition(8, "Ratio", AttributeType.Float, 0), new AttributeDefinition(10, "Code", AttributeType.AlphaNumeric, 9) });
			var part = Part(PartPath("p"));
			await client.CreateParts(new[] { part });
			var measurements = new[] { ("10", "10"), ("9.5", "95"), ("8", "8") }.Select(v => Measurement(part, (8, v.Item1), (10, v.Item2))).ToArray();
			await client.CreateMeasurements(measurements);

			async Task<string[]> Codes(GenericSearchCondition condition) =>
				(await client.GetMeasurements(part.Path, new MeasurementFilterAttributes { SearchCondition = condition, RequestedMeasurementAttributes = All })).Select(m => Value(m.Attributes, 10)).OrderBy(v => v).ToArray();

			GenericSearchAttributeCondition Condition(ushort key, Operation operation, string value) => new GenericSearchAttributeCondition { Attribute = key, Operation = operation, Value = value };
			Assert.Equal(new[] { "10", "95" }, await Codes(Condition(8, Operation.GreaterThan, "9")));
			Assert.Equal(new[] { "95" }, await Codes(Condition(10, Operation.GreaterThan, "9")));
			Assert.Equal(new[] { "95" }, await Codes(new GenericSearchAnd(Condition(10, Operation.IsLikeWithWildcards, "9*"), Condition(8, Operation.LessThanOrEqual, "9.5"))));
			Assert.Equal(new[] { "8" }, await Codes(new GenericSearchNot(Condition(8, Operation.GreaterThan, "9"))));
			Assert.Equal(new[] { "10", "95" }, (await client.GetDistinctMeasurementAttributeValues(10, part.Path, new DistinctMeasurementFilterAttributes { SearchCondition = Condition(10, Operation.GreaterThan, "9") })).OrderBy(v => v));
		}

		[Fact]
		public void DeletesByCriteriaAndSaysWhatEachWriteDid()
		{
			var backend = NewBackend(new QdbConnection().CreateConnection("test"));
			var p = Part(PartPath("p"));
			var s = Part(PartPath("p", "s"));
			var c = Characteristic(s, "c");
			var inserted = backend.InspectionPlanUpdate(new Svc.InspectionPlan.InspectionPlanChanges { Insert = new[] { p.FromRest(), s.FromRest(), (Dom.InspectionPlan.InspectionPlanBase)c.FromRest() } });
			Assert.Equal(new[] { (Guid.Empty, p.Uuid), (p.Uuid, s.Uuid), (s.Uuid, c.Uuid) }, inserted.InsertedInspectionPlans.Select(r => (r.ParentPartUuid, r.InspectionPlanUuid)));

			var measurements = new[] { Measurement(p, (8, "1")), Measurement(p, (8, "2")), Measurement(s, (8, "1")), Measurement(s, (8, "2")) };
			var written = backend.DataUpdate(Svc.Data.DataChanges.CreateInsert(measurements.Select(m => new DataMeasurement { Uuid = m.Uuid, PartUuid = m.PartUuid, Attributes = m.Attributes }).ToArray().FromRest()));
			Assert.Equal(measurements.Select(m => (m.PartUuid, m.Uuid)), written.InsertedMeasurements.Select(r => (r.ParentPartUuid, r.MeasurementUuid)));

			var one = Svc.Measurements.GenericSearchCondition.FromRest(new GenericSearchAttributeCondition { Attribute = 8, Operation = Operation.Equal, Value = "1" }).ToMeasurementSearchCondition();
			var aggregated = backend.DeleteBySearchCriteria(one, null, null, Svc.Measurements.AggregationMeasurementSelection.AggregationMeasurements);
			var shallow = backend.DeleteBySearchCriteria(one, new[] { p.Path.FromRest() }, null, Svc.Measurements.AggregationMeasurementSelection.Measurements);
			var deep = backend.DeleteBySearchCriteria(null, new[] { p.Path.FromRest() }, null, Svc.Measurements.AggregationMeasurementSelection.All, true, MeasurementDeleteBehavior.DeleteDeep.FromRest());
			Assert.Empty(aggregated.DeletedMeasurements);
			Assert.Equal(new[] { measurements[0].Uuid }, shallow.DeletedMeasurements.Single().MeasurementUuids);
			Assert.Equal(new[] { new[] { measurements[1].Uuid }, new[] { measurements[2].Uuid, measurements[3].Uuid } }, deep.DeletedMeasurements.OrderBy(r => r.ParentPartUuid == s.Uuid).Select(r => r.MeasurementUuids.ToArray()));

			var renamed = backend.InspectionPlanUpdate(new Svc.InspectionPlan.InspectionPlanChanges { Update = new[] { Part(PartPath("p", "t")).FromRest() }.Select(x => { x.Uuid = s.Uuid; return (Dom.InspectionPlan.InspectionPlanBase)x; }).ToArray() });
			Assert.Equal(new[] { "/p/s>/p/t", "/p/s/c>/p/t/c" }, renamed.RenamedInspectionPlans.Select(r => r.Old.InspectionPlanPath.DisplayName + ">" + r.New.InspectionPlanPath.DisplayName));
			var deleted = backend.InspectionPlanUpdate(new Svc.InspectionPlan.InspectionPlanChanges { DeleteByUuid = new[] { s.Uuid } });
			Assert.Equal(new[] { (p.Uuid, s.Uuid), (s.Uuid, c.Uuid) }, deleted.DeletedInspectionPlans.Select(r => (r.ParentPartUuid, r.InspectionPlanUuids.Single())));
		}
	}
}
