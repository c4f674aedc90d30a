// Stand-in for the raw data backend (in memory, per database), the thumbnail builder, the raw data client factory and the settings service that reads its settings as raw data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data.FilterString.Tree;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.RawData;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using RawDataApi = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService
{
	/// <summary>The settings the alarm rules read.</summary>
	public interface ISettingsService
	{
		ToleranceLimitsConfiguration GetToleranceLimitsConfiguration();
	}

	public interface ISettingsServiceFactory
	{
		ISettingsService Create(SecurityContext securityContext);
	}

	/// <summary>
	/// Settings stored as raw data of the database's root part (a part target with the empty uuid), one entry per setting, named by its file name,
	/// holding JSON text; where several entries have the name, the last modified counts. Without an entry a setting has its defaults.
	/// </summary>
	public class RawDataSettingsService : ISettingsService
	{
		public const string ToleranceLimitsConfigurationFileName = "ToleranceLimitsConfiguration.json";
		public static readonly RawDataApi.RawDataTargetEntity SettingsTarget = new RawDataApi.RawDataTargetEntity(RawDataApi.RawDataEntity.Part, Guid.Empty.ToString());

		public RawDataSettingsService(global::RawDataService.Rest.IInternalRawDataServiceRestClient rawDataService)
		{
			RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
		}

		public global::RawDataService.Rest.IInternalRawDataServiceRestClient RawDataService { get; }

		public ToleranceLimitsConfiguration GetToleranceLimitsConfiguration()
		{
			var configuration = new ToleranceLimitsConfiguration();
			var json = ReadSetting(ToleranceLimitsConfigurationFileName);
			if (json != null)
				JsonConvert.PopulateObject(json, configuration);
			return configuration;
		}

		private string ReadSetting(string fileName)
		{
			var filter = new FieldCondition(RawDataField.FileName, FilterOperation.Equal, fileName);
			var entry = RawDataService.ListRawData(SettingsTarget.Entity, new[] { SettingsTarget.Uuid }, filter).GetAwaiter().GetResult()
				.OrderBy(i => i.LastModified).ThenBy(i => i.Key).LastOrDefault();
			var data = entry == null ? null : RawDataService.GetRawData(entry.Target, entry.Key).GetAwaiter().GetResult();
			if (data == null)
				return null;
			using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
				return reader.ReadToEnd();
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.RawDataService
{
	/// <summary>Raw data clients for a user, as the server's alarm rules use them.</summary>
	public interface IRawDataServiceFactory
	{
		global::RawDataService.Rest.IInternalRawDataServiceRestClient Create(string userName);
	}

	public class ServiceInformation
	{
		public string Version { get; set; }
	}

	public class RawDataListParameters
	{
		public RawDataTargetEntity[] Targets { get; set; } = new RawDataTargetEntity[0];
		public static RawDataListParameters FromRest(Api.RawDataService.Rest.RawDataListParameters parameters) => new RawDataListParameters { Targets = global::Zenlelio.WELVIREL.PiWeb.HttpApi.Rest.RawDataMappingExtensions.FromRest(parameters.Targets) };
	}

	public class RawDataSelector
	{
		public RawDataSelector(int key, RawDataTargetEntity target)
		{
			Key = key;
			Target = target;
		}

		public int Key { get; }
		public RawDataTargetEntity Target { get; }
		public static RawDataSelector FromRest(Api.RawDataService.Rest.RawDataSelector selector) => new RawDataSelector(selector.Key, global::Zenlelio.WELVIREL.PiWeb.HttpApi.Rest.RawDataMappingExtensions.FromRest(selector.Target));
	}

	public class RawDataFetchParameters
	{
		public RawDataSelector[] RawDataSelector { get; set; } = new RawDataSelector[0];
	}

	public class RawDataUpdateParameters
	{
		public RawData RawData { get; set; }
	}

	/// <summary>
	/// The raw data of one database, in memory: entries per target (entity and uuid, the uuid without case) and key, with bytes, file name,
	/// MIME type, size, MD5 and dates. Targets are not checked against the stored parts, characteristics and measurements.
	/// Lists are ordered by target (as asked, or by uuid), then key; reads hand out copies. Security is not evaluated.
	/// </summary>
	public class RawDataService
	{
		private readonly IQdbDataContextConnection _Connection;
		private readonly Infrastructure.Thumbnails.WindowsShellThumbnailBuilder _ThumbnailBuilder;
		private readonly List<RawData> _Entries;

		public RawDataService(IQdbDataContextConnection connection, SecurityContext securityContext, Infrastructure.Thumbnails.WindowsShellThumbnailBuilder thumbnailBuilder, ILog log, Timing timing)
		{
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_ThumbnailBuilder = thumbnailBuilder;
			_Entries = connection.Database.Component(() => new Store()).Entries;
		}

		private sealed class Store
		{
			public readonly List<RawData> Entries = new List<RawData>();
		}

		private static bool Same(RawDataTargetEntity a, RawDataTargetEntity b) => a.Entity == b.Entity && string.Equals(a.Uuid, b.Uuid, StringComparison.OrdinalIgnoreCase);

		private T Locked<T>(Func<T> action)
		{
			lock (_Connection.Database.SyncRoot)
				return action();
		}

		private RawData Find(RawDataTargetEntity target, int key) => _Entries.FirstOrDefault(e => e.Key == key && Same(e.Information.Target, target));

		private static RawDataInformation Copy(RawDataInformation information) => new RawDataInformation
		{
			Target = information.Target, Key = information.Key, FileName = information.FileName, MimeType = information.MimeType,
			Size = information.Size, MD5 = information.MD5, Created = information.Created, LastModified = information.LastModified
		};

		public ServiceInformation ServiceInformation() => new ServiceInformation { Version = "1.0" };

		public Api.Common.Data.InterfaceVersionRange InterfaceInformation() => new Api.Common.Data.InterfaceVersionRange { SupportedVersions = new[] { new Version(1, 0) } };

		/// <summary>The entries of the targets, in the order of the targets; a target named twice counts once.</summary>
		public IEnumerable<RawDataInformation> RawDataList(RawDataListParameters parameters, string filter)
		{
			var matches = RawDataFilter.Parse(filter);
			return Locked(() => _Entries.Where(e => parameters.Targets.Any(t => Same(t, e.Information.Target)))
				.OrderBy(e => Array.FindIndex(parameters.Targets, t => Same(t, e.Information.Target))).ThenBy(e => e.Key)
				.Select(e => Copy(e.Information)).Where(matches).ToArray());
		}

		/// <summary>The entries of every target of the entity.</summary>
		public IEnumerable<RawDataInformation> RawDataList(RawDataEntity entity, string filter)
		{
			var matches = RawDataFilter.Parse(filter);
			return Locked(() => _Entries.Where(e => e.Information.Target.Entity == entity).OrderBy(e => e.Information.Target.Uuid.ToUpperInvariant(), StringComparer.Ordinal).ThenBy(e => e.Key)
				.Select(e => Copy(e.Information)).Where(matches).ToArray());
		}

		/// <summary>The entries the selectors name, in their order; unknown ones are left out.</summary>
		public IEnumerable<RawData> RawDataFetch(RawDataFetchParameters parameters) =>
			Locked(() => parameters.RawDataSelector.Select(s => Find(s.Target, s.Key)).Where(e => e != null).Select(e => new RawData(Copy(e.Information), (byte[])e.Data.Clone())).ToArray());

		/// <summary>The thumbnail of an entry; null for an unknown entry, or where the builder makes none.</summary>
		public byte[] RawDataThumbnail(RawDataSelector selector)
		{
			var entry = Locked(() => Find(selector.Target, selector.Key));
			return entry == null ? null : _ThumbnailBuilder.BuildThumbnail(entry.Data);
		}

		/// <summary>A negative key creates an entry with the next key of its target (after the highest it has, from 1); another key replaces that entry, which must exist.</summary>
		public void RawDataUpdate(RawDataUpdateParameters parameters) => Locked(() =>
		{
			var rawData = parameters.RawData;
			var target = rawData.Information.Target;
			var existing = rawData.Key < 0 ? null : Find(target, rawData.Key)
				?? throw new InvalidOperationException($"Raw data with key {rawData.Key} of the {target.Entity} '{target.Uuid}' doesn't exist!");
			var key = existing?.Key ?? _Entries.Where(e => Same(e.Information.Target, target)).Select(e => e.Key).DefaultIfEmpty(0).Max() + 1;
			var data = (byte[])rawData.Data.Clone();
			var now = DateTime.UtcNow;
			using var md5 = MD5.Create();
			_Entries.Remove(existing);
			_Entries.Add(new RawData(new RawDataInformation
			{
				Target = target, Key = key, FileName = rawData.Information.FileName, MimeType = rawData.Information.MimeType,
				Size = data.Length, MD5 = new Guid(md5.ComputeHash(data)), Created = existing?.Information.Created ?? now, LastModified = now
			}, data));
			return key;
		});

		/// <summary>Deletes the entry with the key, or every entry of the target without one; what does not exist is left as it is.</summary>
		public void RawDataDelete(RawDataTargetEntity target, int? key) => Locked(() => _Entries.RemoveAll(e => Same(e.Information.Target, target) && (key == null || e.Key == key)));
	}

	/// <summary>Reads the filter text of <see cref="Api.Common.Data.FilterString.Formatter.FilterTreeFormatter"/> into a test of raw data information.</summary>
	internal static class RawDataFilter
	{
		private static readonly string[] Operators = { "eq", "ne", "lt", "le", "gt", "ge" };

		private static readonly Dictionary<RawDataField, (Func<RawDataInformation, object> Get, Func<string, object> Parse, IComparer Comparer)> Fields = new Dictionary<RawDataField, (Func<RawDataInformation, object>, Func<string, object>, IComparer)>
		{
			[RawDataField.Key] = (i => i.Key, Integer, Comparer.DefaultInvariant),
			[RawDataField.FileName] = (i => i.FileName, s => s, StringComparer.OrdinalIgnoreCase),
			[RawDataField.MimeType] = (i => i.MimeType, s => s, StringComparer.OrdinalIgnoreCase),
			[RawDataField.Size] = (i => i.Size, Integer, Comparer.DefaultInvariant),
			[RawDataField.MD5] = (i => i.MD5, s => Guid.Parse(s), Comparer.DefaultInvariant),
			[RawDataField.Created] = (i => i.Created, Time, Comparer.DefaultInvariant),
			[RawDataField.LastModified] = (i => i.LastModified, Time, Comparer.DefaultInvariant)
		};

		private static object Integer(string text) => int.Parse(text, CultureInfo.InvariantCulture);
		private static object Time(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

		/// <summary>No filter text lets everything through.</summary>
		public static Func<RawDataInformation, bool> Parse(string filter)
		{
			if (string.IsNullOrWhiteSpace(filter))
				return _ => true;
			var position = 0;
			var tree = Read(filter, ref position);
			if (position != filter.Length)
				throw new ArgumentException($"The raw data filter '{filter}' has more after position {position}.");
			return Build(tree);
		}

		// node := name [ '(' node ( ',' node )* ')' ] | 'text' (a quote doubled inside)
		private static FilterTree Read(string text, ref int position)
		{
			var start = position;
			if (position < text.Length && text[position] == '\'')
			{
				var value = new StringBuilder();
				while (true)
				{
					if (++position >= text.Length)
						throw new ArgumentException($"The raw data filter '{text}' has an open quote at position {start}.");
					if (text[position] == '\'' && (++position >= text.Length || text[position] != '\''))
						return FilterTree.Text(value.ToString());
					value.Append(text[position]);
				}
			}

			while (position < text.Length && char.IsLetterOrDigit(text[position]))
				position++;
			var name = text.Substring(start, position - start);
			var arguments = new List<FilterTree>();
			if (position < text.Length && text[position] == '(')
			{
				do
				{
					position++;
					arguments.Add(Read(text, ref position));
				} while (position < text.Length && text[position] == ',');

				if (position >= text.Length || text[position++] != ')')
					throw new ArgumentException($"The raw data filter '{text}' lacks a ')' at position {position - 1}.");
			}

			if (name.Length == 0)
				throw new ArgumentException($"The raw data filter '{text}' lacks a name at position {start}.");
			return new FilterTree(name, arguments.ToArray());
		}

		private static Func<RawDataInformation, bool> Build(FilterTree node)
		{
			var operation = Array.IndexOf(Operators, node.Name?.ToLowerInvariant());
			if (operation < 0 || node.Arguments.Count != 2 || node.Arguments[1].Name != null || !Enum.TryParse(node.Arguments[0].Name, true, out RawDataField field))
				throw new ArgumentException($"The raw data filter cannot use '{node.Name}' with these arguments.");
			var (get, parse, comparer) = Fields[field];
			var value = parse(node.Arguments[1].Value);
			return i =>
			{
				var comparison = comparer.Compare(get(i), value);
				return new[] { comparison == 0, comparison != 0, comparison < 0, comparison <= 0, comparison > 0, comparison >= 0 }[operation];
			};
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Backend.Infrastructure.Thumbnails
{
	/// <summary>
	/// Makes thumbnails of raw data. Without the Windows shell or an imaging library, it makes one only where the data is its own thumbnail:
	/// a PNG image of at most <see cref="MaximumSize"/> pixels each way. Everything else has none.
	/// </summary>
	public class WindowsShellThumbnailBuilder
	{
		private const int MaximumSize = 256;
		private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		public WindowsShellThumbnailBuilder(IQdbDataContextConnection connection)
		{ }

		public byte[] BuildThumbnail(byte[] data)
		{
			if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature))
				return null;
			int Dimension(int offset) => data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
			var (width, height) = (Dimension(16), Dimension(20));
			return width > 0 && height > 0 && width <= MaximumSize && height <= MaximumSize ? (byte[])data.Clone() : null;
		}
	}
}
