// Stand-in for the metrology library's attribute access interfaces.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Metrology.Attributes
{
	/// <summary>The attribute values of a characteristic, and those of the catalog entries its catalog attributes point to.</summary>
	public interface IAttributeValueProvider
	{
		object GetAttributeValue(ushort attributeKey);

		object GetCatalogEntryAttributeValue(ushort attributeKey, ushort catalogColumnKey);
	}

	/// <summary>The attribute values of catalog entries.</summary>
	public interface ICatalogEntryValueProvider
	{
		object GetCatalogEntryAttributeValue(Guid catalogUuid, short catalogEntryKey, ushort catalogColumnKey);
	}
}
