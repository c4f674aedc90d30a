/*
 * Resolves one column value of a catalog entry, identified by catalog UUID and entry key, from the
 * catalog collection given at construction.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn
{
	internal class CatalogEntryValueProvider : ICatalogEntryValueProvider
	{
		private readonly CatalogCollection _Catalogs;

		public CatalogEntryValueProvider( CatalogCollection catalogs ) => _Catalogs = catalogs ?? throw new ArgumentNullException( nameof( catalogs ) );

		public object GetCatalogEntryAttributeValue( Guid catalogUuid, short catalogEntryKey, ushort catalogColumnKey )
		{
			var attribute = _Catalogs[catalogUuid, catalogEntryKey].GetAttribute( catalogColumnKey );
			// Prefers RawValue over Value; a missing column yields null.
			return attribute?.RawValue ?? attribute?.Value;
		}
	}
}
