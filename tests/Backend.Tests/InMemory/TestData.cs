/*
 * Shared helpers for the in-memory tests: they open databases, build REST parts, characteristics,
 * measurements and values with fresh UUIDs, and project results to paths, UUIDs and attribute
 * values for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory
{
	/// <summary>Databases and REST data for the in-memory library's tests.</summary>
	internal static class TestData
	{
		/// <summary>
		/// Selects every attribute; measurement reads without it return none.
		/// </summary>
		public static readonly AttributeSelector All = new AttributeSelector(AllAttributeSelection.True);

		public static string TempFile(string extension)
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
			// The empty file makes the path exist, since opening a missing .dfm file is refused.
			File.WriteAllBytes(path, new byte[0]);
			return path;
		}

		public static InMemoryQualityDatabase Open(string path)
		{
			var database = new InMemoryQualityDatabase();
			database.Initialize(new Uri(path), null, QdbConnectionMigrationPolicy.NoMigration);
			return database;
		}

		/// <summary>
		/// Each call builds a new QdbConnection.
		/// </summary>
		public static StaticQualityDatabase Static() => new StaticQualityDatabase(new QdbConnection().CreateConnection("test"));

		public static PathInformation PartPath(params string[] names) => new PathInformation(names.Select(n => new PathElement(InspectionPlanEntity.Part, n)).ToArray());

		public static Attribute[] Attributes(params (ushort Key, string Value)[] attributes) => attributes.Select(a => new Attribute(a.Key, a.Value)).ToArray();

		public static InspectionPlanPart Part(PathInformation path, params (ushort, string)[] attributes) => new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = path, Attributes = Attributes(attributes) };

		public static InspectionPlanCharacteristic Characteristic(InspectionPlanBase parent, string name, params (ushort, string)[] attributes) =>
			new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = new PathInformation(parent.Path, new PathElement(InspectionPlanEntity.Characteristic, name)), Attributes = Attributes(attributes) };

		public static SimpleMeasurement Measurement(InspectionPlanPart part, params (ushort, string)[] attributes) => new SimpleMeasurement { Uuid = Guid.NewGuid(), PartUuid = part.Uuid, Attributes = Attributes(attributes) };

		public static DataMeasurement Values(InspectionPlanPart part, InspectionPlanCharacteristic characteristic, string value) => new DataMeasurement
		{
			Uuid = Guid.NewGuid(), PartUuid = part.Uuid,
			Characteristics = new[] { new DataCharacteristic { Uuid = characteristic.Uuid, Value = new DataValue { Attributes = Attributes((1, value)) } } }
		};

		/// <summary>
		/// PathInformation text takes the form /a/b/ in the assertions.
		/// </summary>
		public static string[] Paths(IEnumerable<InspectionPlanBase> items) => items.Select(i => i.Path.ToString()).ToArray();

		public static Guid[] Uuids(IEnumerable<SimpleMeasurement> measurements) => measurements.Select(m => m.Uuid).ToArray();

		/// <summary>
		/// Returns null when the key is absent and throws when it occurs more than once.
		/// </summary>
		public static string Value(IEnumerable<Attribute> attributes, ushort key) => attributes.SingleOrDefault(a => a.Key == key)?.Value;
	}
}
