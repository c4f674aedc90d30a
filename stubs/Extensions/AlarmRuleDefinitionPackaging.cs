// Stand-in for the packaging library of scripted alarm rule definitions: a package is a zip holding 'manifest.json' with
// name, version, displayName, description and category (a text, or an object of texts by culture name, e.g. {"en": "..."}).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;
using Zenlelio.WELVIREL.PiWeb.Extensions.Packaging.Core;
using static Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.CategoryLog;

namespace Zenlelio.WELVIREL.PiWeb.Logging
{
	public static class LogAdapter
	{
		public static class CategoryLog
		{
			public enum Severity { Info, Warning, Error }

			public class CategoryMessage
			{
				public CategoryMessage(Severity severity, string category, string message)
				{
					Severity = severity;
					Category = category;
					Message = message;
				}

				public Severity Severity { get; }
				public string Category { get; }
				public string Message { get; }
				public override string ToString() => $"{Severity} ({Category}): {Message}";
			}
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.Packaging.Core
{
	public class PackagingException : Exception
	{
		public PackagingException(string message) : base(message)
		{ }
	}

	public class PackageId
	{
		public PackageId(string name, SemVer.Version version)
		{
			Name = name;
			Version = version;
		}

		public string Name { get; }
		public SemVer.Version Version { get; }
		public override string ToString() => $"{Name} {Version}";
	}

	public static class PackageIdHelper
	{
		public static IEnumerable<KeyValuePair<string, string>> ToDictionary(PackageId id)
		{
			yield return new KeyValuePair<string, string>("PackageName", id.Name);
			yield return new KeyValuePair<string, string>("PackageVersion", id.Version?.ToString());
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core
{
	/// <summary>A text in several cultures; the invariant text is the fallback.</summary>
	public class LocalizableText
	{
		public LocalizableText(IDictionary<string, string> texts)
		{
			Texts = new Dictionary<string, string>(texts, StringComparer.OrdinalIgnoreCase);
		}

		public IReadOnlyDictionary<string, string> Texts { get; }
	}

	public static class LocalizationHelper
	{
		/// <summary>The text of the culture, else of its parent cultures, else the invariant one, else any.</summary>
		public static string GetLocalString(LocalizableText text, CultureInfo culture)
		{
			if (text == null || text.Texts.Count == 0)
				return null;
			for (var current = culture ?? CultureInfo.InvariantCulture; ; current = current.Parent)
			{
				if (text.Texts.TryGetValue(current.Name, out var value))
					return value;
				if (current.Equals(CultureInfo.InvariantCulture))
					return text.Texts.Values.First();
			}
		}
	}

	public class PackageProperties
	{
		public string Name { get; set; }
		public SemVer.Version Version { get; set; }
	}

	public class AlarmRuleDefinitionProperties
	{
		public LocalizableText Display { get; set; }
		public LocalizableText Description { get; set; }
		public LocalizableText Category { get; set; }
	}

	public class LoadInfos
	{
		public List<CategoryMessage> LoadMessages { get; } = new List<CategoryMessage>();
	}

	public class AlarmRuleDefinitionPackage
	{
		public PackageProperties PackageProperties { get; } = new PackageProperties();
		public AlarmRuleDefinitionProperties AlarmRuleDefinitionProperties { get; } = new AlarmRuleDefinitionProperties();
		public LoadInfos LoadInfos { get; } = new LoadInfos();

		/// <summary>A package is valid when its load gave no error.</summary>
		public bool IsValid() => LoadInfos.LoadMessages.All(m => m.Severity != Severity.Error);
	}

	public static class PackageUtils
	{
		public static PackageId GetId(AlarmRuleDefinitionPackage package) => new PackageId(package.PackageProperties.Name, package.PackageProperties.Version);
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Infrastructure
{
	public static class AlarmRuleDefinitionPackageLoad
	{
		public const string ManifestName = "manifest.json";

		/// <summary>Reads the manifest of a package zip; a stream that is no zip or holds no readable manifest throws a <see cref="PackagingException"/>.</summary>
		public static AlarmRuleDefinitionPackage FromZipStream(Stream stream, Uri source)
		{
			JObject manifest;
			try
			{
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
				{
					var entry = zip.GetEntry(ManifestName) ?? throw new PackagingException($"The package '{source}' has no {ManifestName}.");
					using (var reader = new StreamReader(entry.Open()))
						manifest = JObject.Parse(reader.ReadToEnd());
				}
			}
			catch (Exception exception) when (exception is InvalidDataException || exception is JsonException)
			{
				throw new PackagingException($"The package '{source}' can't be read: {exception.Message}");
			}

			var package = new AlarmRuleDefinitionPackage();
			package.PackageProperties.Name = (string)manifest["name"];
			package.AlarmRuleDefinitionProperties.Display = ReadText(manifest["displayName"]);
			package.AlarmRuleDefinitionProperties.Description = ReadText(manifest["description"]);
			package.AlarmRuleDefinitionProperties.Category = ReadText(manifest["category"]);
			if (SemVer.Version.TryParse((string)manifest["version"], out var version))
				package.PackageProperties.Version = version;
			else
				package.LoadInfos.LoadMessages.Add(new CategoryMessage(Severity.Error, "manifest", "The manifest has no valid 'version'."));
			if (string.IsNullOrEmpty(package.PackageProperties.Name))
				package.LoadInfos.LoadMessages.Add(new CategoryMessage(Severity.Error, "manifest", "The manifest has no 'name'."));
			if (package.AlarmRuleDefinitionProperties.Display == null)
				package.LoadInfos.LoadMessages.Add(new CategoryMessage(Severity.Error, "manifest", "The manifest has no 'displayName'."));
			return package;
		}

		private static LocalizableText ReadText(JToken token)
		{
			switch (token)
			{
				case JValue value when value.Type == JTokenType.String:
					return new LocalizableText(new Dictionary<string, string> { [""] = (string)value });
				case JObject texts:
					return new LocalizableText(texts.Properties().ToDictionary(p => p.Name, p => (string)p.Value));
				default:
					return null;
			}
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Application
{
	public class AlarmRuleDefinitionRuntimeResources
	{
		public LoadInfos LoadInfos { get; } = new LoadInfos();
	}

	/// <summary>Prepares what the runtime needs of a package; there is no script engine here, so there is nothing to prepare.</summary>
	public class AlarmRuleDefinitionRuntimeResourcesFactory
	{
		public AlarmRuleDefinitionRuntimeResources MakeResources(AlarmRuleDefinitionPackage package)
		{
			return new AlarmRuleDefinitionRuntimeResources();
		}
	}
}
