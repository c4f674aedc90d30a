// Stand-in for the platform's shared domain helpers: search directions, characteristic texts, well-known catalog entries.
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements
{
	/// <summary>Searches for measurements before or after a point in time.</summary>
	public enum SearchDirection
	{
		Preceding,
		Subsequent
	}
}

namespace Zenlelio.PiWeb.Shared.DomainImmutable.Core.InspectionPlan
{
	public class CharacteristicTextInformation
	{
		public CharacteristicTextInformation(string characteristicName, string partName)
		{
			CharacteristicName = characteristicName;
			PartName = partName;
		}

		public string CharacteristicName { get; }

		public string PartName { get; }
	}

	public static class CharacteristicTextInformationExtensions
	{
		/// <summary>The characteristic's name is the path below its part (or <paramref name="fallbackName"/>); the part's name is the part's path.</summary>
		public static CharacteristicTextInformation GetCharacteristicTextInformation(this PathInformation path, string fallbackName = null)
		{
			var elements = path?.ToArray() ?? new PathElement[0];
			var partElements = elements.TakeWhile(e => e.Type == InspectionPlanEntity.Part).ToArray();
			var characteristicName = string.Join(".", elements.Skip(partElements.Length).Select(e => e.Value));
			return new CharacteristicTextInformation(
				string.IsNullOrEmpty(characteristicName) ? fallbackName ?? "" : characteristicName,
				"/" + string.Concat(partElements.Select(e => e.Value + "/")));
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries
{
	public static class Characteristic
	{
		/// <summary>The kind of characteristic, the value of its catalog attribute 12005.</summary>
		public enum Type
		{
			Measured = 0,
			Counted = 1,
			Enumerated = 2
		}
	}
}
