/*
 * Exercises the raw data client of a file-backed database: files are attached to a part target and
 * a value target, then listed, read, thumbnailed, fetched in bulk, updated and deleted in turn,
 * with each step checking what the previous one left.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using RawDataService.Rest;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using static Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory.TestData;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests.InMemory
{
	/// <summary>Raw data through the public raw data client.</summary>
	public class RawDataTests
	{
		private static readonly byte[] SmallPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		/// <summary>
		/// The UUID is carried as text; the value target below joins two UUIDs with a bar.
		/// </summary>
		private static RawDataTargetEntity Target(RawDataEntity entity, object uuid) => new RawDataTargetEntity(entity, uuid.ToString());

		/// <summary>
		/// Creation passes key -1, and the listing shows keys 1 and 2 assigned per target in
		/// creation order.
		/// </summary>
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
			// Size counts bytes (five for first), and the MD5 field is the content's 16-byte hash
			// read as a Guid.
			Assert.Equal(new Guid(MD5.Create().ComputeHash(Text("first"))), listed[0].MD5);
			Assert.Equal("first", Encoding.UTF8.GetString(await client.GetRawData(part, 1)));
			Assert.Equal(SmallPng, await client.GetRawDataThumbnail(part, 2));
			// The image comes back as its own thumbnail, while the text file has none.
			Assert.Null(await client.GetRawDataThumbnail(part, 1));
			// Key 3 does not exist on the part, so the bulk read returns only the value's file.
			var bulk = await client.GetRawDataBulk(new RawDataBulkQuery { Selectors = new[] { new RawDataSelector { Target = value, Key = 1 }, new RawDataSelector { Target = part, Key = 3 } } });
			Assert.Equal(("value.txt", "of a value"), (Assert.Single(bulk).FileName, Encoding.UTF8.GetString(bulk[0].Data)));

			await client.UpdateRawData(Info(part, "notes.md", "text/markdown", 1), Text("second"));
			var updated = (await client.ListRawData(RawDataEntity.Part, new[] { part.Uuid }))[0];
			// Updating key 1 keeps its key and creation time, while name, type and size (six
			// bytes) change.
			Assert.Equal((1, "notes.md", "text/markdown", 6, listed[0].Created), (updated.Key, updated.FileName, updated.MimeType, updated.Size, updated.Created));
			Assert.True(updated.LastModified >= listed[0].LastModified);
			Assert.Equal("second", Encoding.UTF8.GetString((await client.GetRawDataBulk(new[] { updated }))[0].Data));

			await client.DeleteRawData(part, 2);
			Assert.Equal(new[] { "notes.md" }, Names(await client.ListRawData(new[] { part })));
			// Without a key, every file of the part is deleted, and the value's file stays.
			await client.DeleteRawData(part);
			Assert.Equal(new[] { "value.txt" }, Names(await client.ListRawData(new[] { part, value })));
		}
	}
}
