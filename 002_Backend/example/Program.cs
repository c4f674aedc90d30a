/*
 * Runs one linear command-line session against an in-memory quality database. It checks for a
 * single argument and initializes the database from that file. Every later call is made
 * synchronously by blocking on the returned task with Wait or Result. Main returns 2 on a wrong
 * argument count, 1 when initialization fails with an argument or I/O error, and 0 at the end; any
 * other failure escapes Main.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Example;

/// <summary>
/// Opens the database file given on the command line, writes a part, two characteristics and a few measurements with values
/// through the data service client, reads them back and prints them; then uploads a text file as raw data of the part and lists the part's raw data,
/// and writes one user setting and reads it back.
/// </summary>
public static class Program
{
    /// <summary>
    /// Attribute keys. Definitions for them are created first, and every later attribute, sort
    /// order and lookup refers to them by these numbers.
    /// </summary>
    private const ushort MeasuredValue = 1;
    private const ushort MeasurementTime = 4;


    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("Usage: Example <database file: .dfs, .dfm or .mdf>");
            return 2;
        }

        using var database = new InMemoryQualityDatabase();
        try
        {
            // The path is made absolute because a relative path string would make the Uri
            // constructor throw UriFormatException.
            database.Initialize(new Uri(Path.GetFullPath(args[0])), null, QdbConnectionMigrationPolicy.NoMigration);
        }
        catch (Exception exception) when (exception is ArgumentException or IOException)
        {
            Console.Error.WriteLine(exception.Message);
            return 1;
        }

        var client = database.DataServiceRest;
        // Wait blocks until the call completes and rethrows a failure wrapped in
        // AggregateException.
        client.CreateAttributeDefinitions(Entity.Measurement, new AbstractAttributeDefinition[] { new AttributeDefinition(MeasurementTime, "Time", AttributeType.DateTime, 0) }).Wait();
        client.CreateAttributeDefinitions(Entity.Value, new AbstractAttributeDefinition[] { new AttributeDefinition(MeasuredValue, "Value", AttributeType.Float, 0) }).Wait();

        var partPath = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Example part"));
        var part = new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = partPath };
        // Each characteristic path extends the part path, and the characteristics are created
        // after the part.
        var characteristics = new[] { "Diameter", "Length" }
            .Select(name => new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = new PathInformation(partPath, new PathElement(InspectionPlanEntity.Characteristic, name)) })
            .ToArray();
        client.CreateParts(new[] { part }).Wait();
        client.CreateCharacteristics(characteristics).Wait();

        var start = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
        // Makes three measurements one hour apart, with times in round-trip "o" format. The value
        // for characteristic n in measurement i is 10*(n+1)+0.1*i, so Length (n = 1) in the third
        // measurement (i = 2) gets 20 + 0.2 = 20.2.
        var measurements = Enumerable.Range(0, 3).Select(i => new DataMeasurement
        {
            Uuid = Guid.NewGuid(),
            PartUuid = part.Uuid,
            Attributes = new[] { new Attribute(MeasurementTime, start.AddHours(i).ToString("o", CultureInfo.InvariantCulture)) },
            Characteristics = characteristics.Select((c, n) => new DataCharacteristic
            {
                Uuid = c.Uuid,
                Value = new DataValue { Attributes = new[] { new Attribute(MeasuredValue, (10 * (n + 1) + 0.1 * i).ToString(CultureInfo.InvariantCulture)) } }
            }).ToArray()
        }).ToArray();
        client.CreateMeasurementValues(measurements).Wait();

        foreach (var storedPart in client.GetParts(partPath).Result)
            Console.WriteLine($"Part {storedPart.Path} ({storedPart.Uuid})");
        foreach (var characteristic in client.GetCharacteristics(partPath).Result)
            Console.WriteLine($"  Characteristic {characteristic.Path} ({characteristic.Uuid})");

        var all = new AttributeSelector(AllAttributeSelection.True);
        // Requests all measurement and value attributes, sorted ascending by the time attribute,
        // so the output follows the hour offsets.
        var filter = new MeasurementValueFilterAttributes { RequestedMeasurementAttributes = all, RequestedValueAttributes = all, OrderBy = new[] { new Order(MeasurementTime, OrderDirection.Asc, Entity.Measurement) } };
        foreach (var measurement in client.GetMeasurementValues(partPath, filter).Result)
        {
            // Single throws if the attribute is missing or appears twice.
            var time = measurement.Attributes.Single(a => a.Key == MeasurementTime).Value;
            // Matches each returned characteristic to the local array by Uuid to print its name;
            // Single throws for a Uuid not in that array.
            var values = measurement.Characteristics.Select(c => $"{characteristics.Single(x => x.Uuid == c.Uuid).Path.Name} = {c.Value.Attributes.Single(a => a.Key == MeasuredValue).Value}");
            Console.WriteLine($"  Measurement at {time}: {string.Join(", ", values)}");
        }

        var rawDataClient = database.RawDataServiceRest;
        // The raw data is attached to the part, addressed by its Uuid as text.
        var partTarget = new RawDataTargetEntity(RawDataEntity.Part, part.Uuid.ToString());
        rawDataClient.CreateRawData(new RawDataInformation { Target = partTarget, FileName = "notes.txt", MimeType = "text/plain" }, Encoding.UTF8.GetBytes("Measured on machine 3.")).Wait();
        foreach (var information in rawDataClient.ListRawData(new[] { partTarget }).Result)
            Console.WriteLine($"  Raw data {information.Key}: {information.FileName} ({information.MimeType}, {information.Size} bytes, MD5 {information.MD5})");

        // The setting is written and then read back through the same configuration service.
        database.ConfigurationService.WriteUserSetting("Example.LastPart", partPath.ToString());
        Console.WriteLine($"User setting Example.LastPart = {database.ConfigurationService.ReadUserSetting("Example.LastPart")}");

        return 0;
    }
}
