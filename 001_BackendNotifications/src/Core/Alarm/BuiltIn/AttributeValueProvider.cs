/*
 * Reads attribute values from one attribute item for alarm rules. It can also resolve a
 * catalog-typed attribute, through the configuration and catalogs, into a column of the referenced
 * catalog entry. GetCatalogEntryAttributeValue builds on GetAttributeValue: the item's value
 * becomes the entry key, the configuration names the catalog, and the catalogs supply the entry.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Configuration;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn
{
	internal class AttributeValueProvider : IAttributeValueProvider
	{
		private readonly IAttributeItem _AttributeItem;
		private readonly Configuration _Configuration;
		private readonly CatalogCollection _Catalogs;

		/// <summary>
		/// Only the attribute item is required; without both configuration and catalogs, catalog
		/// lookups return null.
		/// </summary>
		public AttributeValueProvider( IAttributeItem attributeItem, Configuration configuration = null, CatalogCollection catalogs = null )
		{
			_AttributeItem = attributeItem ?? throw new ArgumentNullException( nameof( attributeItem ) );
			_Configuration = configuration;
			_Catalogs = catalogs;
		}

		private static CatalogEntry GetCatalogEntry( Configuration configuration, CatalogCollection catalogs, ushort attributeKey, short catalogEntryKey )
		{
			// The cast yields null for an attribute whose definition is not a catalog attribute
			// definition, so such attributes resolve to no entry.
			var attributeDefinition = configuration.GetDefinition( attributeKey ) as CatalogAttributeDefinition;
			if ( attributeDefinition == null )
				return null;

			return catalogs[attributeDefinition.Catalog, catalogEntryKey];
		}

		public object GetAttributeValue( ushort attributeKey )
		{
			var attribute = _AttributeItem.GetAttribute( attributeKey );
			// Prefers RawValue and falls back to Value; a missing attribute gives null.
			return attribute?.RawValue ?? attribute?.Value;
		}

		public object GetCatalogEntryAttributeValue( ushort attributeKey, ushort catalogColumnKey )
		{
			// For example, a stored value 3 converts to entry key 3; a value that does not convert
			// to a 16-bit integer ends the lookup with null.
			var isCatalogEntryKey = TryConvert.ToInt16( GetAttributeValue( attributeKey ),
				out var catalogEntryKey );

			if ( !isCatalogEntryKey )
				return null;

			if ( _Configuration == null || _Catalogs == null )
				return null;

			var catalogEntryAttribute = GetCatalogEntry( _Configuration, _Catalogs, attributeKey, catalogEntryKey )
				?.GetAttribute( catalogColumnKey );

			return catalogEntryAttribute?.RawValue ?? catalogEntryAttribute?.Value;
		}
	}
}
