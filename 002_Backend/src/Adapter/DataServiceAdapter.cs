/*
 * Serves two client-facing data service contracts from one backend data service: synchronous
 * methods that take and return Soap types, and Task-returning methods that use the REST model
 * types. Each backend call runs inside the base class's Execute, which hands a lambda a
 * connection, a security context and a timing object along with the operation name.
 * CreateDataService turns those three into a new backend service each time it is called. Arguments
 * are mapped to domain types with FromSoap/FromRest, the service does the work, and results are
 * mapped back with ToSoap/ToRest. The part and characteristic update methods first read the
 * existing paths, so that each item is sent either as an in-place update or as a move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using DataService.Rest;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.ConfigurationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Attributes.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Catalogs.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Common.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Configuration.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Data.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.InspectionPlan.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Measurements.Mappings;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Soap = DataService.Soap;

namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter
{
	/// <summary>
	/// Stateless apart from what the base class holds. Each call builds its own service instance,
	/// so calls share no per-request state within this class.
	/// </summary>
	public class DataServiceAdapter : ServiceAdapter, IDataService, IInternalDataServiceRestClient, IDataServiceRestClientBase<InternalDataServiceFeatureMatrix>
	{
		/// <summary>
		/// The connection factory is handed to the base class, which passes connections to the
		/// Execute lambdas.
		/// </summary>
		public DataServiceAdapter( IServiceConnectionFactory serviceConnectionFactory ) : base( serviceConnectionFactory ) { }


		/// <summary>
		/// Builds a backend service over the connection for one operation. It passes the base
		/// class's Log, null for the third argument, and a raw-data settings factory built over the
		/// same connection, so settings are read through that connection.
		/// </summary>
		private Backend.Application.AppServices.DataService.DataService CreateDataService( Backend.Orm.IQdbDataContextConnection connection, Backend.Application.Security.SecurityContext security, Backend.Application.Logging.Timing timing )
		{
			return new Backend.Application.AppServices.DataService.DataService( connection, security, null, Log, timing, new InMemoryRawDataSettingsServiceFactory( connection ) );
		}

		public Soap.ServiceInformation ServiceInformation()
		{
			// Maps the service information with the static ToSoap helper rather than an extension
			// method. The REST variant further down uses the matching ToRest on the same backend
			// result.
			return Execute( ( connection, security, timing ) => Backend.Application.AppServices.DataService.ServiceInformation.ToSoap( CreateDataService( connection, security, timing ).ServiceInformation() ), nameof( ServiceInformation ) );
		}

		public Soap.Configuration ConfigurationSearch()
		{
			return Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.ConfigurationSearch().ToSoap();
				},
				nameof( ConfigurationSearch ) );
		}

		public void ConfigurationUpdate( Soap.ConfigurationUpdateChanges update )
		{
			// The SOAP request is converted before Execute is entered, so a mapping exception is
			// thrown before any service is created.
			var updateRequest = Backend.Application.AppServices.DataService.Configuration.ConfigurationUpdateChanges.FromSoap( update );
			Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					service.ConfigurationUpdate( updateRequest );
				},
				nameof( ConfigurationUpdate ) );
		}

		public IEnumerable<Soap.Catalog> CatalogueSearch( Soap.CatalogueSearchCriteria searchCriteria )
		{
			// ToSoap is applied lazily through Select. Each catalogue is therefore mapped only
			// when the caller enumerates the result, after Execute has returned.
			return Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service
						.CatalogueSearch( Backend.Application.AppServices.DataService.Catalogs.CatalogueSearchCriteria.FromSoap( searchCriteria ) )
						.Select( c => c.ToSoap() );
				},
				nameof( CatalogueSearch ) );
		}

		public void CatalogueUpdate( Soap.CatalogueChanges changes )
		{
			Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.CatalogueUpdate( Backend.Application.AppServices.DataService.Catalogs.CatalogueChanges.FromSoap( changes ) );
				},
				nameof( CatalogueUpdate ) );
		}

		public IEnumerable<Soap.InspectionPlanBase> InspectionPlanSearch( Soap.InspectionPlanSearchCriteria searchCriteria )
		{
			// ToArray drains the streamed search while still inside Execute. The trailing Select
			// is lazy, so ToSoap runs only as the caller enumerates.
			return Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.StreamedInspectionPlanSearch( Backend.Application.AppServices.DataService.InspectionPlan.InspectionPlanSearchCriteria.FromSoap( searchCriteria ) ).ToArray()
						.Select( i => i.ToSoap() );
				},
				nameof( InspectionPlanSearch ) );
		}

		public void InspectionPlanUpdate( Soap.InspectionPlanChanges changes )
		{
			// The backend result is returned from the lambda but dropped, because this SOAP method
			// is void. The same holds for the other void update wrappers that return from their
			// lambda.
			Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.InspectionPlanUpdate( Backend.Application.AppServices.DataService.InspectionPlan.InspectionPlanChanges.FromSoap( changes ) );
				},
				nameof( InspectionPlanUpdate ) );
		}

		public IEnumerable<Soap.SimpleMeasurement> MeasurementSearch( Soap.MeasurementSearchCriteria searchCriteria, Soap.MeasurementStatistics statistics = Soap.MeasurementStatistics.None )
		{
			// The false flag and the mapped statistics mode go to the streamed search. Select(m =>
			// m.Value) unwraps each streamed item. ToArray completes the search inside Execute
			// before the lazy ToSoap mapping.
			return Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.StreamedMeasurementSearch( Backend.Application.AppServices.DataService.Measurements.MeasurementSearchCriteria.FromSoap( searchCriteria ), false, statistics.FromSoap() ).Select( m => m.Value ).ToArray()
						.Select( m => m.ToSoap() );
				},
				nameof( MeasurementSearch ) );
		}

		public void MeasurementUpdate( Soap.MeasurementChanges changes )
		{
			Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.MeasurementUpdate( Backend.Application.AppServices.DataService.Measurements.MeasurementChanges.FromSoap( changes ) );
				},
				nameof( MeasurementUpdate ) );
		}

		public IEnumerable<string> DistinctMeasurementAttributValueSearch( Soap.DistinctMeasurementAttributeValueSearchCriteria searchCriteria )
		{
			// ToArray forces the distinct values to be collected while the connection from Execute
			// is still in use.
			return Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.DistinctMeasurementAttributValueSearch( Backend.Application.AppServices.DataService.Measurements.DistinctMeasurementAttributeValueSearchCriteria.FromSoap( searchCriteria ) ).ToArray();
				},
				nameof( DistinctMeasurementAttributValueSearch ) );
		}

		public IEnumerable<Soap.DataMeasurement> DataSearch( Soap.DataSearchCriteria searchCriteria )
		{
			// The two null arguments are the slots where GetMeasurementValues passes its
			// modification-date bounds, so this SOAP search has no date range. This call passes
			// true in the last slot, while GetMeasurementValues passes false.
			return Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.StreamedDataSearch( Backend.Application.AppServices.DataService.Data.DataSearchCriteria.FromSoap( searchCriteria ), null, null, true ).ToArray()
						.Select( m => m.ToSoap() );
				},
				nameof( DataSearch ) );
		}

		public void DataUpdate( Soap.DataChanges changes )
		{
			Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.DataUpdate( Backend.Application.AppServices.DataService.Data.DataChanges.FromSoap( changes ) );
				},
				nameof( DataUpdate ) );
		}

		public uint DataDelete( Soap.DataDeleteCriteria deleteCriteria )
		{
			// DataDelete is called with true. The reported result is the number of entries in the
			// status's DeletedMeasurements, narrowed to uint.
			return Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					var status = service.DataDelete( Backend.Application.AppServices.DataService.Data.DataDeleteCriteria.FromSoap( deleteCriteria ), true );
					return ( uint )status.DeletedMeasurements.Count;
				},
				nameof( DataDelete ) );
		}

		public Task<Api.DataService.Rest.ServiceInformation> GetServiceInformation( CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// Task.Run with the token only keeps the work from starting if the token is already
			// cancelled. Once Execute is running, the token is not observed. The same applies to
			// every Task.Run-based method below.
			return Task.Run( () => Execute( ( connection, security, timing ) => Backend.Application.AppServices.DataService.ServiceInformation.ToRest( CreateDataService( connection, security, timing ).ServiceInformation() ), "GetServiceInformation" ), cancellationToken );
		}

		public Task<Api.Common.Data.InterfaceVersionRange> GetInterfaceInformation( CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () => Execute( ( connection, security, timing ) => Backend.Application.AppServices.DataService.InterfaceVersionRange.ToRest( CreateDataService( connection, security, timing ).InterfaceInformation() ), "GetInterfaceInformation" ), cancellationToken );
		}

		public Task<InternalDataServiceFeatureMatrix> GetFeatureMatrix( CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// The feature matrix is built solely from the interface version range the service
			// reports, converted to its REST form.
			return Task.Run<InternalDataServiceFeatureMatrix>( () => Execute( ( connection, security, timing ) =>
				{
					var interfaceInformation = CreateDataService( connection, security, timing ).InterfaceInformation();
					return new DataServiceFileConnectionFeatureMatrix( Backend.Application.AppServices.DataService.InterfaceVersionRange.ToRest( interfaceInformation ) );
				}, "GetFeatureMatrix" ),
				cancellationToken );
		}

		public Task<Configuration> GetConfiguration( CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// Reads the whole configuration and returns it mapped to the REST model.
			return Task.Run( () => Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.ConfigurationSearch().ToRest();
				},
				nameof( GetConfiguration ) ), cancellationToken );
		}

		public Task CreateAttributeDefinitions( Entity entity, AbstractAttributeDefinition[] definitions, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// Every definition is paired with the same entity, and all go into one Insert
				// batch, so the backend receives them in a single ConfigurationUpdate. An empty
				// array yields an empty Insert batch rather than an early return.
				var changes = new ConfigurationUpdateChanges()
				{
					Insert = definitions.Select( d => new ConfigurationChangeEntry( entity.FromRest(), d.FromRest() ) ).ToArray()
				};
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						service.ConfigurationUpdate( changes );
					},
					nameof( CreateAttributeDefinitions ) );
			}, cancellationToken );
		}

		public Task UpdateAttributeDefinitions( Entity entity, AbstractAttributeDefinition[] definitions, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// Same shape as CreateAttributeDefinitions, but the entries go into Update instead
				// of Insert.
				var changes = new ConfigurationUpdateChanges()
				{
					Update = definitions.Select( d => new ConfigurationChangeEntry( entity.FromRest(), d.FromRest() ) ).ToArray()
				};
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						service.ConfigurationUpdate( changes );
					},
					nameof( UpdateAttributeDefinitions ) );
			}, cancellationToken );
		}

		public Task DeleteAttributeDefinitions( Entity entity, ushort[] keys = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// The current configuration is read first, because deletion entries must carry
				// full definitions and the caller supplies only keys.
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						var configuration = service.ConfigurationSearch();
						var changes = new ConfigurationUpdateChanges();

						// A null or empty key array means every definition of that entity is
						// deleted.
						if ( keys == null || keys.Length == 0 )
						{
							changes.Delete = configuration.GetDefinitions( entity.FromRest() ).Select( d => new ConfigurationChangeEntry( entity.FromRest(), d ) ).ToArray();
						}
						else
						{
							// Keys are looked up one by one, and lookups that yield null are
							// dropped. With keys [1, 2] where only 1 is defined for the entity,
							// one delete entry is sent and 2 is silently skipped.
							changes.Delete = keys.Select( k => configuration.GetDefinition( entity.FromRest(), k ) ).Where( k => k != null ).Select( d => new ConfigurationChangeEntry( entity.FromRest(), d ) ).ToArray();
						}

						service.ConfigurationUpdate( changes );
					},
					nameof( DeleteAttributeDefinitions ) );
			}, cancellationToken );
		}

		public Task DeleteAllAttributeDefinitions( CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// Deletes all attributes of all entities in one ConfigurationUpdate. Each
				// attribute's entity comes from GetTypeForKey on its key.
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						var configuration = service.ConfigurationSearch();
						var changes = new ConfigurationUpdateChanges()
						{
							Delete = configuration.AllAttributes.Select( d => new ConfigurationChangeEntry( configuration.GetTypeForKey( d.Key ).Value, d ) ).ToArray()
						};

						service.ConfigurationUpdate( changes );
					},
					nameof( DeleteAllAttributeDefinitions ) );
			}, cancellationToken );
		}

		public Task<Catalog[]> GetAllCatalogs( CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// An empty criteria object carries no restriction, so the search returns every
			// catalogue.
			var criteria = new CatalogueSearchCriteria();

			return Task.Run( () =>
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.CatalogueSearch( criteria ).Select( c => c.ToRest() ).ToArray();
					},
					nameof( GetAllCatalogs ) ), cancellationToken );
		}

		public Task<Catalog> GetCatalog( Guid catalogUuid, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			var criteria = new CatalogueSearchCriteria()
			{
				CatalogueRestriction = new[] { catalogUuid }
			};

			return Task.Run( () =>
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// SingleOrDefault gives null when the uuid matches nothing, which surfaces
						// as a null Catalog. It throws if more than one catalogue matches.
						return service.CatalogueSearch( criteria ).SingleOrDefault()?.ToRest();
					},
					nameof( GetCatalog ) ), cancellationToken );
		}

		public Task CreateCatalogs( Catalog[] catalogs, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// Creation is split into two lists in one change set. CreateCatalogue carries each
				// catalogue with its valid attributes, and AppendToCatalogue adds that catalogue's
				// entries under its uuid. FromRest is therefore run twice per catalogue, once for
				// each list.
				var changes = new CatalogueChanges()
				{
					CreateCatalogue = catalogs.Select( cat =>
					{
						var c = cat.FromRest();
						return new CatalogueCreateChanges()
						{
							Catalog = c,
							Attributes = cat.ValidAttributes,
						};
					} ).ToArray(),
					AppendToCatalogue = catalogs.Select( cat =>
					{
						var c = cat.FromRest();
						return new CatalogueAppendToCatalogue()
						{
							ToCatalogue = c.Uuid,
							CatalogEntries = c.CatalogEntries
						};
					} ).ToArray()
				};

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.CatalogueUpdate( changes );
					},
					nameof( CreateCatalogs ) );
			}, cancellationToken );
		}

		public Task UpdateCatalogs( Catalog[] catalogs, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// Each catalogue contributes to two lists. Update holds the catalogue plus its
				// full entry list keyed by the catalogue uuid. UpdateCatalogue holds the catalogue
				// with its valid attributes. Both go to the backend in one CatalogueUpdate call.
				var changes = new CatalogueChanges()
				{
					Update = catalogs.Select( catalogue =>
					{
						var c = catalogue.FromRest();
						return new CatalogueSimpleChanges()
						{
							Catalogs = new Backend.Domain.Data.Catalogs.SimpleCatalog[] { c },
							CatalogueEntries = new[] { new CatalogueEntrySimpleChanges() { Catalogue = catalogue.Uuid, CatalogEntries = c.CatalogEntries } }
						};
					} ).ToArray(),
					UpdateCatalogue = catalogs.Select( catalogue =>
					{
						var c = catalogue.FromRest();
						return new CatalogueUpdateChanges()
						{
							Catalog = c,
							Attributes = catalogue.ValidAttributes,
						};
					} ).ToArray()
				};

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.CatalogueUpdate( changes );
					},
					nameof( UpdateCatalogs ) );
			}, cancellationToken );
		}

		public Task DeleteCatalogs( Guid[] catalogUuids = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				Execute( ( connection, security, timing ) =>
					{
						// With no uuids given, all existing catalogues are found and the captured
						// parameter is overwritten with their uuids. An empty array, by contrast,
						// produces an empty delete list.
						if ( catalogUuids == null )
						{
							var catalogs = CreateDataService( connection, security, timing ).CatalogueSearch( new CatalogueSearchCriteria() );
							catalogUuids = catalogs.Select( c => c.Uuid ).ToArray();
						}

						var changes = new CatalogueChanges()
						{
							DeleteCatalogue = catalogUuids.Select( uuid => new CatalogueDeleteChanges()
							{
								Catalogue = uuid
							} ).ToArray()
						};

						// A second service instance is created over the same connection, security
						// and timing for the update. The first instance served only the lookup.
						var service = CreateDataService( connection, security, timing );
						return service.CatalogueUpdate( changes );
					},
					nameof( DeleteCatalogs ) );
			}, cancellationToken );
		}

		public Task CreateCatalogEntries( Guid catalogUuid, CatalogEntry[] entries, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
				{
					// The entries are mapped to domain entries outside Execute. The method-group
					// form calls the mapping extension statically for each entry.
					var changes = new CatalogueChanges()
					{
						AppendToCatalogue = new[]
						{
							new CatalogueAppendToCatalogue()
							{
								ToCatalogue = catalogUuid,
								CatalogEntries = entries.Select( Backend.Application.AppServices.DataService.Catalogs.Mappings.CatalogEntryMappingExtensions.FromRest ).ToArray()
							}
						}
					};

					Execute( ( connection, security, timing ) =>
						{
							var service = CreateDataService( connection, security, timing );
							return service.CatalogueUpdate( changes );
						},
						nameof( CreateCatalogEntries ) );
				}, cancellationToken );
		}

		public Task DeleteCatalogEntries( Guid catalogUuid, short[] keys = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );

						var changes = new CatalogueChanges();
						// Null or empty keys mean every entry of the catalogue is removed. The
						// current entries are fetched so they can be named explicitly.
						if ( keys == null || keys.Length == 0 )
						{
							var catalogue = service.CatalogueSearch( new CatalogueSearchCriteria() { CatalogueRestriction = new[] { catalogUuid } } ).SingleOrDefault();
							changes.RemoveFromCatalogue = new[]
							{
								new CatalogueRemoveFromCatalogue()
								{
									FromCatalogue = catalogUuid,
									CatalogEntries = catalogue?.CatalogEntries
								}
							};
						}
						else
						{
							changes.RemoveFromCatalogue = new[]
							{
								new CatalogueRemoveFromCatalogue()
								{
									FromCatalogue = catalogUuid,
									CatalogEntries = keys.Select( key => new Backend.Domain.Data.Catalogs.CatalogEntry( key ) ).ToArray()
								}
							};
						}

						service.CatalogueUpdate( changes );
					},
					nameof( DeleteCatalogEntries ) );
			}, cancellationToken );
		}

		public Task<IEnumerable<Api.DataService.Rest.VersioningInformation>> GetVersioningInformation( PathInformation partPath = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// ToArray collects the versioning entries inside Execute. The conversion
						// to the REST type happens lazily when the result is enumerated.
						return service.VersioningInformation( partPath.FromRest() ).ToArray().Select( i => Backend.Application.AppServices.DataService.VersioningInformation.ToRest( i ) );
					},
					nameof( GetVersioningInformation ) ), cancellationToken );
		}

		public Task<IEnumerable<InspectionPlanPart>> GetParts( PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null,
			bool withHistory = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// Defaults differ from GetCharacteristics. Depth falls back to 1, and a null path
			// starts at the root. The search is restricted to parts, and the
			// RestrictToEntitySpecified flag is set so the restriction is applied.
			var criteria = new InspectionPlanSearchCriteria()
			{
				RequestedPartAttributes = requestedPartAttributes?.FromRest(),
				WithHistory = withHistory,
				Depth = depth ?? 1,
				StartPath = partPath != null ? partPath.FromRest() : Backend.Domain.Data.Paths.PathInformation.Root,
				UuidRestriction = partUuids,
				RestrictToEntity = RestrictToEntityType.Parts,
				RestrictToEntitySpecified = true
			};

			return Task.Run( () => Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					// OfType keeps only domain part objects from the streamed results before they
					// are mapped to REST.
					return service.StreamedInspectionPlanSearch( criteria ).OfType<Backend.Domain.Data.InspectionPlan.InspectionPlanPart>().ToArray().Select( i => i.ToRest() );
				},
				nameof( GetParts ) ), cancellationToken );
		}

		public Task<InspectionPlanPart> GetPartByUuid( Guid partUuid, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// Only a uuid restriction and the entity type are set. Depth and start path are left
			// at the criteria's defaults.
			var criteria = new InspectionPlanSearchCriteria()
			{
				RequestedPartAttributes = requestedPartAttributes?.FromRest(),
				WithHistory = withHistory,
				UuidRestriction = new[] { partUuid },
				RestrictToEntity = RestrictToEntityType.Parts,
				RestrictToEntitySpecified = true
			};

			return Task.Run( () =>
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// SingleOrDefault returns null when no part matches, which reaches the
						// caller as a null part. It throws if more than one matches.
						var part = service.StreamedInspectionPlanSearch( criteria ).OfType<Backend.Domain.Data.InspectionPlan.InspectionPlanPart>().SingleOrDefault();
						return part?.ToRest();
					}, nameof( GetPartByUuid ) ), cancellationToken );
		}

		public Task CreateParts( InspectionPlanPart[] parts, bool versioningEnabled = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// A null or empty array completes the task without creating a service or calling
				// Execute.
				if ( parts == null || parts.Length == 0 )
					return;

				var changes = new InspectionPlanChanges()
				{
					Insert = parts.Select( i => InspectionPlanBaseMappingExtensions.FromRest( i ) ).ToArray(),
					VersioningEnabled = versioningEnabled
				};

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.InspectionPlanUpdate( changes );
					},
					nameof( CreateParts ) );
			}, cancellationToken );
		}

		public Task UpdateParts( InspectionPlanPart[] parts, bool versioningEnabled = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				if ( parts == null || parts.Length == 0 )
					return;

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// Looks up the stored path of every requested uuid at depth 0 with all
						// attributes. The result is a dictionary from uuid to current path, used
						// to tell updates from moves.
						var existingParts = service.StreamedInspectionPlanSearch( new InspectionPlanSearchCriteria()
						{
							UuidRestriction = parts.Select( i => i.Uuid ).ToArray(),
							RestrictToEntity = RestrictToEntityType.Parts,
							RestrictToEntitySpecified = true,
							Depth = 0,
							RequestedCharacteristicAttributes = new Backend.Domain.Data.Attributes.AttributeSelector( Backend.Domain.Data.Attributes.AllAttributeSelection.All )
						} ).ToDictionary( i => i.Uuid, i => i.Path );

						var update = new List<Backend.Domain.Data.InspectionPlan.InspectionPlanBase>();
						var moveList = new List<InspectionPlanMove>();

						foreach ( var part in parts )
						{
							Backend.Domain.Data.InspectionPlan.InspectionPlanPart restPart = part.FromRest();
							// A uuid with no stored path aborts the whole batch with an exception,
							// before InspectionPlanUpdate is called. No part of the batch is
							// applied by this method.
							Backend.Domain.Data.Paths.PathInformation existingPath = existingParts.GetValue( part.Uuid );
							if ( existingPath == null )
								throw new InvalidOperationException( $"Item with uuid '{part.Uuid}' doesn't exist!" );

							// The stored parent path (mapped to REST) is compared with the
							// requested parent. For example, stored /A/P1 and requested /A/P1 have
							// the same parent /A, so the part is updated in place. Requested /B/P1
							// has a different parent, so the part is moved from /A/P1 under /B.
							if ( PathInformationComparer.Default.Compare( existingPath.ParentPath.ToRest(), part.Path.ParentPath ) == 0 )
							{
								update.Add( restPart );
							}
							else
							{
								// A move carries only the existing path, the new parent, the
								// comment and the timestamp. Other changed fields of a moved part
								// are not placed in the update list.
								moveList.Add( new InspectionPlanMove()
								{
									Entity = existingPath,
									NewParentEntity = restPart.Path.ParentPath,
									Comment = part.Comment,
									Timestamp = part.Timestamp
								} );
							}
						}

						// Updates and moves go to the backend together in one
						// InspectionPlanUpdate, with the caller's versioning flag.
						var changes = new InspectionPlanChanges()
						{
							Update = update.ToArray(),
							Move = moveList.ToArray(),
							VersioningEnabled = versioningEnabled
						};

						service.InspectionPlanUpdate( changes );
					},
					nameof( UpdateParts ) );
			}, cancellationToken );
		}

		public Task DeleteParts( PathInformation partPath, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// Deletes the single entity at the given path. There is no early return here,
				// unlike the uuid overload.
				var changes = new InspectionPlanChanges()
				{
					Delete = new[] { partPath.FromRest() }
				};

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.InspectionPlanUpdate( changes );
					},
					nameof( DeleteParts ) );
			}, cancellationToken );
		}

		public Task DeleteParts( Guid[] partUuids, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// A null or empty uuid array returns before Execute, so no service is created.
				if ( partUuids == null || partUuids.Length == 0 )
					return;

				var changes = new InspectionPlanChanges()
				{
					DeleteByUuid = partUuids,
				};

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.InspectionPlanUpdate( changes );
					},
					nameof( DeleteParts ) );
			}, cancellationToken );
		}

		public Task ClearPart( Guid partUuid, IEnumerable<ClearPartKeepEntities> clearPartKeepEntities = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// The part is looked up by uuid at depth 0. The cast below expects the
						// search to return a SimplePart for a part uuid.
						var part = service.StreamedInspectionPlanSearch( new InspectionPlanSearchCriteria()
						{
							UuidRestriction = new Guid[] { partUuid },
							RestrictToEntity = RestrictToEntityType.Parts,
							RestrictToEntitySpecified = true,
							Depth = 0,
							RequestedCharacteristicAttributes = new Backend.Domain.Data.Attributes.AttributeSelector( Backend.Domain.Data.Attributes.AllAttributeSelection.All )
						} ).SingleOrDefault();

						// An unknown uuid makes this a no-op. The keep-entity list is mapped
						// lazily and passed through as null when the caller gave none.
						if ( part != null )
							service.InspectionPlanClearPart( ( Backend.Domain.Data.InspectionPlan.SimplePart )part, clearPartKeepEntities?.Select( p => p.FromRest() ) );
					},
					nameof( ClearPart ) );
			}, cancellationToken );
		}

		public Task<IEnumerable<InspectionPlanCharacteristic>> GetCharacteristics( PathInformation partPath = null, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null,
			bool withHistory = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// Depth falls back to ushort.MaxValue, so by default the whole subtree under the path
			// is searched. All entity types are requested, and OfType below keeps only
			// characteristics.
			var criteria = new InspectionPlanSearchCriteria()
			{
				RequestedCharacteristicAttributes = requestedCharacteristicAttributes?.FromRest(),
				WithHistory = withHistory,
				Depth = depth ?? ushort.MaxValue,
				StartPath = partPath.FromRest(),
				RestrictToEntity = RestrictToEntityType.All,
				RestrictToEntitySpecified = true
			};

			return Task.Run( () => Execute( ( connection, security, timing ) =>
				{
					var service = CreateDataService( connection, security, timing );
					return service.StreamedInspectionPlanSearch( criteria ).OfType<Backend.Domain.Data.InspectionPlan.InspectionPlanCharacteristic>().ToArray().Select( i => i.ToRest() );
				},
				nameof( GetCharacteristics ) ), cancellationToken );
		}

		public Task<IEnumerable<InspectionPlanCharacteristic>> GetCharacteristicsByUuids( Guid[] charUuids, AttributeSelector requestedCharacteristicAttributes = null,
			bool withHistory = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// The search is restricted to characteristics by uuid with no start path or depth.
			// Uuids that match nothing are simply absent from the result.
			var criteria = new InspectionPlanSearchCriteria()
			{
				RequestedCharacteristicAttributes = requestedCharacteristicAttributes?.FromRest(),
				WithHistory = withHistory,
				UuidRestriction = charUuids,
				RestrictToEntity = RestrictToEntityType.Characteristics,
				RestrictToEntitySpecified = true
			};

			return Task.Run( () =>
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// ToArray finishes the search inside Execute. The REST mapping is deferred
						// until the caller enumerates.
						var characteristics = service.StreamedInspectionPlanSearch( criteria ).OfType<Backend.Domain.Data.InspectionPlan.InspectionPlanCharacteristic>().ToArray();
						return characteristics.Select( c => c.ToRest() );
					}, nameof( GetCharacteristicsByUuids ) ), cancellationToken );
		}

		public Task<InspectionPlanCharacteristic> GetCharacteristicByUuid( Guid charUuid, AttributeSelector requestedCharacteristicAttributes = null,
			bool withHistory = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			var criteria = new InspectionPlanSearchCriteria()
			{
				RequestedCharacteristicAttributes = requestedCharacteristicAttributes?.FromRest(),
				WithHistory = withHistory,
				UuidRestriction = new[] { charUuid },
				RestrictToEntity = RestrictToEntityType.Characteristics,
				RestrictToEntitySpecified = true
			};

			return Task.Run( () =>
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// SingleOrDefault yields null for an unknown uuid and throws if more than
						// one characteristic matches.
						var characteristic = service.StreamedInspectionPlanSearch( criteria ).OfType<Backend.Domain.Data.InspectionPlan.InspectionPlanCharacteristic>().SingleOrDefault();
						return characteristic?.ToRest();
					}, nameof( GetCharacteristicByUuid ) ), cancellationToken );
		}

		public Task CreateCharacteristics( InspectionPlanCharacteristic[] characteristics, bool versioningEnabled = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// A null or empty array completes the task without touching the backend.
				if ( characteristics == null || characteristics.Length == 0 )
					return;

				var changes = new InspectionPlanChanges()
				{
					Insert = characteristics.Select( i => InspectionPlanBaseMappingExtensions.FromRest( i ) ).ToArray(),
					VersioningEnabled = versioningEnabled
				};

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.InspectionPlanUpdate( changes );
					},
					nameof( CreateCharacteristics ) );
			}, cancellationToken );
		}

		public Task UpdateCharacteristics( InspectionPlanCharacteristic[] characteristics, bool versioningEnabled = false, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				if ( characteristics == null || characteristics.Length == 0 )
					return;

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// Stored paths of the requested characteristics are read at depth 0 so
						// each one can be classified as an update or a move, exactly as in
						// UpdateParts.
						var existingCharacteristics = service.StreamedInspectionPlanSearch( new InspectionPlanSearchCriteria()
						{
							UuidRestriction = characteristics.Select( i => i.Uuid ).ToArray(),
							RestrictToEntity = RestrictToEntityType.Characteristics,
							RestrictToEntitySpecified = true,
							Depth = 0,
							RequestedCharacteristicAttributes = new Backend.Domain.Data.Attributes.AttributeSelector( Backend.Domain.Data.Attributes.AllAttributeSelection.All )
						} ).ToDictionary( i => i.Uuid, i => i.Path );

						var update = new List<Backend.Domain.Data.InspectionPlan.InspectionPlanBase>();
						var moveList = new List<InspectionPlanMove>();

						foreach ( var characteristic in characteristics )
						{
							Backend.Domain.Data.InspectionPlan.InspectionPlanCharacteristic restCharacteristic = characteristic.FromRest();
							Backend.Domain.Data.Paths.PathInformation existingPath = existingCharacteristics.GetValue( characteristic.Uuid );
							// A missing uuid stops the whole batch with InvalidOperationException
							// before anything is sent.
							if ( existingPath == null )
								throw new InvalidOperationException( $"Item with uuid '{characteristic.Uuid}' doesn't exist!" );

							// An unchanged parent means an in-place update. A different parent
							// produces a move that carries only the path, new parent, comment and
							// timestamp.
							if ( PathInformationComparer.Default.Compare( existingPath.ParentPath.ToRest(), characteristic.Path.ParentPath ) == 0 )
							{
								update.Add( restCharacteristic );
							}
							else
							{
								moveList.Add( new InspectionPlanMove()
								{
									Entity = existingPath,
									NewParentEntity = restCharacteristic.Path.ParentPath,
									Comment = characteristic.Comment,
									Timestamp = characteristic.Timestamp
								} );
							}
						}

						var changes = new InspectionPlanChanges()
						{
							Update = update.ToArray(),
							Move = moveList.ToArray(),
							VersioningEnabled = versioningEnabled
						};

						service.InspectionPlanUpdate( changes );
					},
					nameof( UpdateCharacteristics ) );
			}, cancellationToken );
		}

		public Task DeleteCharacteristics( PathInformation charPath, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// Path-based delete, sent unconditionally. The uuid overload below returns early
				// on null or empty input.
				var changes = new InspectionPlanChanges()
				{
					Delete = new[] { charPath.FromRest() }
				};

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.InspectionPlanUpdate( changes );
					},
					nameof( DeleteCharacteristics ) );
			}, cancellationToken );
		}

		public Task DeleteCharacteristics( Guid[] charUuid, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				if ( charUuid == null || charUuid.Length == 0 )
					return;

				var changes = new InspectionPlanChanges()
				{
					DeleteByUuid = charUuid,
				};

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.InspectionPlanUpdate( changes );
					},
					nameof( DeleteCharacteristics ) );
			}, cancellationToken );
		}

		public Task<SimpleMeasurement[]> GetMeasurements( PathInformation partPath = null, MeasurementFilterAttributes filter = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			// The REST filter is converted once, outside the task. A null filter leaves
			// domainFilter null, and every criteria field below then takes its fallback.
			var domainFilter = filter != null ? Backend.Application.AppServices.DataService.Measurements.MeasurementFilterAttributes.FromRest( filter ) : null;

			return Task.Run( () =>
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// The configuration is read because turning the generic search condition
						// into a data search condition needs the attribute definitions.
						var configuration = service.ConfigurationSearch();

						// The fallbacks are: no measurement attributes, newest measuring time
						// first, no deep search, and LimitResult -1. The aggregation mode falls
						// back to plain measurements.
						var criteria = new Backend.Application.AppServices.DataService.Measurements.MeasurementSearchCriteria()
						{
							RequestedMeasurementAttributes = domainFilter?.RequestedMeasurementAttributes ?? new Backend.Domain.Data.Attributes.AttributeSelector( Backend.Domain.Data.Attributes.AllAttributeSelection.None ),
							Order = domainFilter?.OrderBy ?? new[] { new Backend.Application.AppServices.DataService.Order( Backend.Domain.Data.WellKnownKeys.MeasuringTime, Backend.Application.AppServices.DataService.OrderDirection.Descending, Backend.Domain.Data.Entity.Measurement ) },
							Path = new Backend.Application.AppServices.DataService.Data.DataSearchPath( domainFilter?.Deep ?? false, partPath.FromRest() ),
							PartUuid = domainFilter?.PartUuids,
							SearchCondition = domainFilter?.SearchCondition.ToDataSearchCondition( configuration ).ToMeasurementSearchCondition(),
							LimitResult = domainFilter?.LimitResult ?? -1,
							MeasurementUuid = domainFilter?.MeasurementUuids,
							MergeAttributes = domainFilter?.MergeAttributes,
							MergeCondition = domainFilter?.MergeCondition ?? Backend.Application.AppServices.DataService.Measurements.MeasurementMergeCondition.DefaultMode,
							MergeMasterPart = domainFilter?.MergeMasterPart,
							AggregationMeasurements = domainFilter?.AggregationMeasurements ?? Backend.Application.AppServices.DataService.Measurements.AggregationMeasurementSelection.Measurements,
						};

						// The modification-date bounds come straight from the REST filter rather
						// than the domain filter. Statistics default to None. The results are
						// unwrapped, collected, and mapped to an array inside Execute.
						return service
							.StreamedMeasurementSearch( criteria, false, domainFilter?.Statistics ?? Backend.Application.AppServices.DataService.Measurements.MeasurementStatistics.None, filter?.FromModificationDate, filter?.ToModificationDate )
							.Select( m => m.Value ).ToArray()
							.Select( m => m.ToRest() )
							.ToArray();
					}, nameof( GetMeasurements ) ), cancellationToken );
		}

		public Task<string[]> GetDistinctMeasurementAttributeValues( ushort key, PathInformation partPath = null, DistinctMeasurementFilterAttributes filter = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			var domainFilter = filter != null ? Backend.Application.AppServices.DataService.Measurements.DistinctMeasurementFilterAttributes.FromRest( filter ) : null;

			// Criteria are built outside the task. Unlike GetMeasurements, the search condition is
			// converted without reading the configuration.
			var criteria = new Backend.Application.AppServices.DataService.Measurements.DistinctMeasurementAttributeValueSearchCriteria()
			{
				RequestedMeasurementAttribute = ( short )key,
				Order = domainFilter?.OrderBy ?? new[] { new Backend.Application.AppServices.DataService.Order( Backend.Domain.Data.WellKnownKeys.MeasuringTime, Backend.Application.AppServices.DataService.OrderDirection.Descending, Backend.Domain.Data.Entity.Measurement ) },
				Path = new Backend.Application.AppServices.DataService.Data.DataSearchPath( domainFilter?.Deep ?? false, partPath.FromRest() ),
				PartUuid = domainFilter?.PartUuids,
				SearchCondition = domainFilter?.SearchCondition?.ToMeasurementSearchCondition(),
				LimitResult = ( short )Math.Min( domainFilter?.LimitResult ?? -1, short.MaxValue ),
				MeasurementUuid = domainFilter?.MeasurementUuids,
				AggregationMeasurements = domainFilter?.AggregationMeasurements ?? Backend.Application.AppServices.DataService.Measurements.AggregationMeasurementSelection.Measurements,
			};

			return Task.Run( () => Execute( ( connection, security, timing ) =>
			{
				var service = CreateDataService( connection, security, timing );
				return service.DistinctMeasurementAttributValueSearch( criteria ).ToArray();
			}, nameof( GetDistinctMeasurementAttributeValues ) ), cancellationToken );
		}

		public Task CreateMeasurements( SimpleMeasurement[] measurements, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				if ( measurements == null || measurements.Length == 0 )
					return;

				// Only attributes, part uuid and uuid are carried into the new measurements, and
				// any other fields of the REST measurements are not passed on.
				var emptyMeasurements = measurements.Select( p => new Backend.Domain.Data.Measurements.EmptyMeasurement()
				{
					Attributes = p.Attributes.FromRest(),
					PartUuid = p.PartUuid,
					Uuid = p.Uuid
				} ).ToArray();

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.MeasurementUpdate( new Backend.Application.AppServices.DataService.Measurements.MeasurementChanges( emptyMeasurements ) );
					}, nameof( CreateMeasurements ) );
			}, cancellationToken );
		}

		public Task UpdateMeasurements( SimpleMeasurement[] measurements, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				if ( measurements == null || measurements.Length == 0 )
					return;

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );

						// Updates use the data-change path rather than MeasurementUpdate, wrapping
						// the mapped measurements in a measurement-update change set.
						var dataChanges = Backend.Application.AppServices.DataService.Data.DataChanges.CreateMeasurementUpdate( measurements.Select( p => p.FromRest() ) );
						return service.DataUpdate( dataChanges );
					}, nameof( UpdateMeasurements ) );
			}, cancellationToken );
		}

		public Task DeleteMeasurementsByPartPath( PathInformation partPath = null, GenericSearchCondition filter = null, AggregationMeasurementSelection aggregation = AggregationMeasurementSelection.Measurements, MeasurementDeleteBehavior deep = MeasurementDeleteBehavior.DeleteForCurrentPartOnly, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// A null mapped filter stays null through ?., so the deletion is then not narrowed
				// by a condition.
				var domainFilter = Backend.Application.AppServices.DataService.Measurements.GenericSearchCondition.FromRest( filter )?.ToMeasurementSearchCondition();
				// A single path is wrapped in an array. A null path gives a null array, which is
				// passed on through FromRest.
				var paths = partPath != null ? new PathInformation[] { partPath } : null;

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// There is no early return, so the delete always reaches the backend. The
						// true flag and the mapped delete behaviour decide how far beyond the
						// given part it reaches.
						return service.DeleteBySearchCriteria( domainFilter, paths.FromRest(), null, aggregation.FromRest(), true, deep.FromRest() );
					}, nameof( DeleteMeasurementsByPartPath ) );
			}, cancellationToken );
		}

		public Task DeleteMeasurementsByPartUuids( Guid[] partUuids, GenericSearchCondition filter = null, AggregationMeasurementSelection aggregation = AggregationMeasurementSelection.Measurements, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				var domainFilter = Backend.Application.AppServices.DataService.Measurements.GenericSearchCondition.FromRest( filter )?.ToMeasurementSearchCondition();

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// The delete behaviour is fixed to OnlySelectedTarget, so only the listed
						// parts are affected. A null or empty uuid array is still sent to the
						// backend.
						return service.DeleteBySearchCriteria( domainFilter, null, partUuids, aggregation.FromRest(), true, Backend.Application.AppServices.DataService.Measurements.MeasurementDeleteBehavior.OnlySelectedTarget );
					}, nameof( DeleteMeasurementsByPartUuids ) );
			}, cancellationToken );
		}

		public Task DeleteMeasurementsByUuid( Guid[] measurementUuids, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// A null or empty array returns before Execute, so nothing is deleted.
				if ( measurementUuids == null || measurementUuids.Length == 0 )
					return;

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						return service.DeleteByMeasurementUuids( measurementUuids, true );
					}, nameof( DeleteMeasurementsByUuid ) );
			}, cancellationToken );
		}

		public Task<DataMeasurement[]> GetMeasurementValues( PathInformation partPath = null, MeasurementValueFilterAttributes filter = null, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			var domainFilter = filter != null ? Backend.Application.AppServices.DataService.Measurements.MeasurementValueFilterAttributes.FromRest( filter ) : null;

			// Defaults are no value or measurement attributes, newest measuring time first, no
			// deep search and no limit (-1). SkipPaths is set for every request made here.
			var criteria = new DataSearchCriteria()
			{
				RequestedValueAttributes = domainFilter?.RequestedValueAttributes ?? new Backend.Domain.Data.Attributes.AttributeSelector( Backend.Domain.Data.Attributes.AllAttributeSelection.None ),
				RequestedMeasurementAttributes = domainFilter?.RequestedMeasurementAttributes ?? new Backend.Domain.Data.Attributes.AttributeSelector( Backend.Domain.Data.Attributes.AllAttributeSelection.None ),
				Order = domainFilter?.OrderBy ?? new[] { new Backend.Application.AppServices.DataService.Order( Backend.Domain.Data.WellKnownKeys.MeasuringTime, Backend.Application.AppServices.DataService.OrderDirection.Descending, Backend.Domain.Data.Entity.Measurement ) },
				SkipPaths = true,
				Path = new Backend.Application.AppServices.DataService.Data.DataSearchPath( domainFilter?.Deep ?? false, partPath.FromRest() ),
				PartUuid = domainFilter?.PartUuids,
				CharUuid = domainFilter?.CharacteristicsUuidList,
				LimitResult = domainFilter?.LimitResult ?? -1,
				MeasurementRestriction = domainFilter?.MeasurementUuids,
				MergeAttributes = domainFilter?.MergeAttributes,
				AggregationMeasurements = domainFilter?.AggregationMeasurements ?? Backend.Application.AppServices.DataService.Measurements.AggregationMeasurementSelection.Measurements,
			};

			return Task.Run( () =>
				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// The configuration is read only when a search condition is present. That
						// condition is written into the shared criteria inside the task, just
						// before the search runs.
						if ( domainFilter?.SearchCondition != null )
						{
							var configuration = service.ConfigurationSearch();
							criteria.SearchCondition = domainFilter.SearchCondition.ToDataSearchCondition( configuration );
						}
						// Modification-date bounds come from the REST filter, and the last flag is
						// false, unlike the true that DataSearch passes. The array is mapped to
						// REST in one step.
						return service.StreamedDataSearch( criteria, filter?.FromModificationDate, filter?.ToModificationDate, false ).ToArray().ToRest();
					}, nameof( GetMeasurementValues ) ), cancellationToken );
		}

		public Task CreateMeasurementValues( DataMeasurement[] values, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				// A null or empty array completes the task without calling the backend.
				if ( values == null || values.Length == 0 )
					return;

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// New values are inserted through a data insert change set built from the
						// mapped measurements.
						return service.DataUpdate( Backend.Application.AppServices.DataService.Data.DataChanges.CreateInsert( values.FromRest() ) );
					}, nameof( CreateMeasurementValues ) );
			}, cancellationToken );
		}

		public Task UpdateMeasurementValues( DataMeasurement[] values, CancellationToken cancellationToken = default( CancellationToken ) )
		{
			return Task.Run( () =>
			{
				if ( values == null || values.Length == 0 )
					return;

				Execute( ( connection, security, timing ) =>
					{
						var service = CreateDataService( connection, security, timing );
						// Same as CreateMeasurementValues, but the change set is built as an
						// update instead of an insert.
						return service.DataUpdate( Backend.Application.AppServices.DataService.Data.DataChanges.CreateUpdate( values.FromRest() ) );
					}, nameof( UpdateMeasurementValues ) );
			}, cancellationToken );
		}
	}
}
